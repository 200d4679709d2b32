using System;
using System.Collections.Generic;

namespace NorriZo {
	/// <summary>
	/// Checks items' rules, each in the item's own environment.
	/// </summary>
	public class RulesEngine {
		/// <summary>
		/// Yields one readable message per item whose rule does not hold, or cannot be evaluated
		/// because it names something the environment lacks.
		/// </summary>
		public static IEnumerable<string> CheckRules(IEnumerable<AgamaItem> items) {
			foreach(AgamaItem item in items) {
				if(item.Rule == null || item.Rule is TrueExpression) {
					continue;
				}
				string message = null;
				try {
					if(!Rule.Int16AsBool(item.Rule.Eval(item.Environment))) {
						message = string.Format("{0} breaks its rule: {1}", item.GetDescriptionDisplayStringQuoted(), item.Rule.PrettyPrint(item.Environment));
					}
				} catch(Exception e) {
					if(!(e is NoSuchVariableException || e is KeyNotFoundException)) {
						throw;
					}
					message = string.Format("{0} rule could not be checked: {1}", item.GetDescriptionDisplayStringQuoted(), e.Message);
				}
				if(message != null) {
					yield return message;
				}
			}
		}
	}
}
