/*
 * Exception that a rule's FunctionExpression raises when the function name is not one it knows.
 */
using System;

namespace NorriZo {
	public class NoSuchFunctionException : ApplicationException {
		public NoSuchFunctionException(string s) : base(s) {}
	}
}
