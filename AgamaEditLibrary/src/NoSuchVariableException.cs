/*
 * Exception that ItemExpression.Eval raises when the item source has no item with the rule's name.
 */
using System;

namespace NorriZo {
	public class NoSuchVariableException : ApplicationException {
		public NoSuchVariableException(string s) : base(s) {}
	}
}
