using System;
using System.Collections.Generic;
using System.Text;

namespace NorriZo {
	/// <remarks>
	/// Overview:
	///
	/// This file describes a data structure (call it Rule) for computing boolean (bit-type) formulae. Additionally provides a factory pattern function for converting a boolean formula from a string into into an instance of the corresponding Rule.
	///
	/// Suppose that we have three ladder elements x, y, and z. Suppose also we want to compute the expression:
	///
	///  (y < 5) | !z ? x << 5 : 3800
	///
	/// This operations is defined in the expression language as simply:
	/// 
	///  y < 5  y 5 &lt;
	///  !z     z !
	///  |      |
	///  x      x      x 5 &lt;&lt;
	///  ?      y      y 5 &lt; z ! | x 5 &lt;&lt; 3800 ?
	///  :      3800   y 5 &lt; z ! | x 5 &lt;&lt; 3800 ?
	///
	///  In C, one would write:
	/// 
	///  ( ( ( (y < 5) | !z ) ? ( x << 5 ) : ( 3800 ) )
	///
	/// C operator precendence rules will ensure that the resulting instruction is:
	///
	///  ( ( y < 5 ) | ( !z ) ) ? ( x << 5 ) : ( 3800 )
	///
	///	One could of course avoid this parsing ambiguity by writing:
	///
	///  ((y<5)|!(z))?(x<<5):3800
	///
	/// However, in general the expression language would be illegible with every expression in parentheses.
	/// But coming up with new operator precedence rules brings its own risks, so the most robust would
	/// simply be to use RPN:
	///
	///  y 5 < z ! | x 5 &lt;&lt; 3800 ?
	/// 
	///
	/// This file does three things:
	///
	/// 1) Parses a RPN string into a parse-tree.
	///
	/// 2) Evaluates the RPN string according to the parse tree built in 1.
	///
	/// 3) Generates a pretty-printed equivalent to the expression string.
	/// 
	/// The parser in (1) will handle an RPN string of variables from a given source as well as string constants of various types.
	///
	/// A theoretical downside to this approach versus, say, Agama-Express directly is that things like parentheses get compiled away.
	/// But this is by design: An RPN equivalent will always suffice. And pretty-printing is taken care of here in C# so the Agama ladder user can avoid difficult-to-decipher expressions!
	/// </remarks>
	/// <example>
	///
	/// AgamaItemSource environment = ...;
	/// 
	/// Rule myRule = Rule.Parse("y 5 < z ! | x 5 &lt;&lt; 3800 ?");
	///
	/// Console.Writeline(myRule.Eval(environment)); // Writes true or false depending on values in the environment
	/// Console.Writeline(myRule.PrettyPrint(environment)); // Writes (y < 5) || !z ? x << 5 : 3800
	///
	/// </example>
	public abstract class Rule {
		protected Rule() {
		}




		/// <summary> Parses an RPN string into a parse tree object. If there's an error in the RPN string, throws ArgumentException. </summary>
		public static Rule Parse(string rule) {
			// An empty or null rule is always true.
			if(rule == null || rule == "") {
				return new TrueExpression();
			}

			string[] tokens = rule.Split(new string[]{" ", "\t", "\r", "\n"}, StringSplitOptions.RemoveEmptyEntries);
			Stack<Rule> operandStack = new Stack<Rule>();

			foreach(string token in tokens) {
				Rule nextExpr;
				switch(ClassifyToken(token)) {
					// Int16.Parse throws OverflowException for values outside -32768..32767.
					case TokenType.Integer: nextExpr = new IntegerExpression(Int16.Parse(token)); break;
					case TokenType.Enum: nextExpr = new EnumExpression(token); break;
					// A function takes exactly one argument, the top of the stack.
					case TokenType.Func: nextExpr = new FunctionExpression(token, operandStack.Pop()); break;
					case TokenType.Item: nextExpr = new ItemExpression(token); break;
					case TokenType.UnaryOp: {
						Rule operand = operandStack.Pop();
						nextExpr = new UnaryExpression(token, operand);
					}
					break;
					case TokenType.BinaryOp: {
						// Operands pop in reverse, so "a b -" means a - b.
						Rule op2 = operandStack.Pop();
						Rule op1 = operandStack.Pop();
						nextExpr = new BinaryExpression(token, op1, op2);
					}
					break;
					default:
						// Unreachable as written, because ClassifyToken falls back to Item.
						throw new ArgumentException(string.Format("Unrecognized token: {0}", token));
				}
				operandStack.Push(nextExpr);
			}

			// Leftover operands mean an operator is missing. An empty stack throws
			// InvalidOperationException, not ArgumentException.
			if(operandStack.Count > 1) {
				throw new ArgumentException(string.Format("Rule has more operands than its operators take: {0}", rule));
			}
			return operandStack.Pop();
		}




		public string PrettyPrint(AgamaItemSource env) {
			StringBuilder sb = new StringBuilder();
			PrettyPrintInternal(env, 0, sb);
			return sb.ToString();
		}
		public abstract void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb);




		public abstract short Eval(AgamaItemSource env);
		public abstract IEnumerable<string> GetReferencedItems();




		public static short BoolAsInt16(bool b) {
			return b ? (short)1 : (short)0;
		}
		public static bool Int16AsBool(short i) {
			return i != 0;
		}




		#region private members


		enum TokenType {
			Item,
			Enum,
			BinaryOp,
			UnaryOp,
			Func,
			Integer,
		}


		/// <summary>
		/// The check order matters: operators win over functions, enums and integers, and anything
		/// unmatched is treated as an item name.
		/// </summary>
		private static TokenType ClassifyToken(string t) {
			if(UnaryExpression.IsUnaryOperator(t)) {
				return TokenType.UnaryOp;
			}
			if(BinaryExpression.IsBinaryOperator(t)) {
				return TokenType.BinaryOp;
			}
			if(FunctionExpression.IsFunction(t)) {
				return TokenType.Func;
			}
			if(EnumExpression.IsEnumerationValue(t)) {
				return TokenType.Enum;
			}
			if(IntegerExpression.IsInteger(t)) {
				return TokenType.Integer;
			}
			return TokenType.Item;
		}


		#endregion private members
	}




	#region Rule specializations




	/// <summary> A rule that applies a binary operator to two operand rules. </summary>
	/// <para>
	/// Works on any operation of two short operands whose result is a third short.
	///
	/// Doesn't do strict typing.
	/// </para>
	public class BinaryExpression : Rule {
		public static bool IsBinaryOperator(string op) {
			return GetOpInfoIndex(op) >= 0;
		}




		private class OpInfo {
			public string Symbol;
			/// <summary>
			/// Table order decides nothing, because lookups match by symbol only.
			/// </summary>
			public int Priority; // Greater priority comes first in a series of operations as though they were parenthesized. Equal priority goes left-to-right.
			public BinOpFunc Func;
			public OpInfo(string s, int p, BinOpFunc f) {
				this.Symbol = s;
				this.Priority = p;
				this.Func = f;
			}
		}

		private static int GetOpInfoIndex(string op) {
			return Array.FindIndex<BinaryExpression.OpInfo>(BinaryOps, delegate(BinaryExpression.OpInfo oi) {
				return op == oi.Symbol;
			});
		}

		private static OpInfo[] BinaryOps = new BinaryExpression.OpInfo[]{
			// Arithmetic
			new OpInfo("*", 7, delegate(short left, short right) { return (short)(left * right); }),
			new OpInfo("/", 7, delegate(short left, short right) { return (short)(left / right); }),
			new OpInfo("%", 6, delegate(short left, short right) { return (short)(left % right); }),
			new OpInfo("<<", 5, delegate(short left, short right) { return (short)(left << right); }),
			new OpInfo(">>", 5, delegate(short left, short right) { return (short)(left >> right); }),
			new OpInfo("+", 4, delegate(short left, short right) { return (short)(left + right); }),
			new OpInfo("-", 4, delegate(short left, short right) { return (short)(left - right); }),
			new OpInfo("<=", 3, delegate(short left, short right) { return Rule.BoolAsInt16(left <= right); }),
			new OpInfo(">=", 3, delegate(short left, short right) { return Rule.BoolAsInt16(left >= right); }),
			new OpInfo("==", 3, delegate(short left, short right) { return Rule.BoolAsInt16(left == right); }),
			new OpInfo("!=", 3, delegate(short left, short right) { return Rule.BoolAsInt16(left != right); }),
			new OpInfo("<", 3, delegate(short left, short right) { return Rule.BoolAsInt16(left < right); }),
			new OpInfo(">", 3, delegate(short left, short right) { return Rule.BoolAsInt16(left > right); }),
			new OpInfo("^", 2, delegate(short left, short right) { return (short)(left ^ right); }),
			new OpInfo("|", 2, delegate(short left, short right) { return (short)(left | right); }),
			new OpInfo("&", 2, delegate(short left, short right) { return (short)(left & right); }),
			new OpInfo("&&", 1, delegate(short left, short right) { return Rule.BoolAsInt16(Rule.Int16AsBool(left) && Rule.Int16AsBool(right)); }),
			new OpInfo("||", 1, delegate(short left, short right) { return Rule.BoolAsInt16(Rule.Int16AsBool(left) || Rule.Int16AsBool(right)); })
		};
		private delegate short BinOpFunc(short left, short right);




		private OpInfo Info;
		private Rule Left;
		private Rule Right;
		public BinaryExpression(string op, Rule left, Rule right) {
			// An unknown op gives index -1, which throws IndexOutOfRangeException.
			this.Info = BinaryExpression.BinaryOps[BinaryExpression.GetOpInfoIndex(op)];
			this.Left = left;
			this.Right = right;
		}
		public override short Eval(AgamaItemSource env) {
			return this.Info.Func(this.Left.Eval(env), this.Right.Eval(env));
		}
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			// Parentheses are added only when this operator binds looser than its parent. The right
			// operand is printed one priority higher, so "a b c - -" prints a - (b - c).
			bool needsParen = this.Info.Priority < priority;

			if(needsParen) {
				sb.Append('(');
			}

			this.Left.PrettyPrintInternal(env, this.Info.Priority, sb);
			sb.Append(" " + this.Info.Symbol + " ");
			this.Right.PrettyPrintInternal(env, this.Info.Priority + 1, sb);

			if(needsParen) {
				sb.Append(')');
			}
		}
		public override IEnumerable<string> GetReferencedItems() {
			foreach(string s in this.Left.GetReferencedItems()) {
				yield return s;
			}

			foreach(string s in this.Right.GetReferencedItems()) {
				yield return s;
			}
		}
	}


	/// <summary> The empty rule, which always holds. </summary>
	public class TrueExpression : Rule {
		public override short Eval(AgamaItemSource env) {
			return Rule.BoolAsInt16(true);
		}
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			sb.Append("true");
		}
		public override IEnumerable<string> GetReferencedItems() {
			yield break;
		}
	}




	/// <summary> An integer constant. </summary>
	public class IntegerExpression : Rule {
		public static bool IsInteger(string t) {
			short i;
			return short.TryParse(t, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out i);
		}

		private short Value;
		public IntegerExpression(short value) {
			this.Value = value;
		}
		public override short Eval(AgamaItemSource env) {
			return this.Value;
		}
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			sb.Append(this.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
		public override IEnumerable<string> GetReferencedItems() {
			yield break;
		}
	}




	/// <summary> An enumeration value, written as its AgamaEnum.Identifier ("e" + group + name). </summary>
	public class EnumExpression : Rule {
		/// <summary>
		/// Decided by the token alone, since parsing has no item definitions: "e" followed by an
		/// upper-case letter, as in "eModeOff".
		/// </summary>
		public static bool IsEnumerationValue(string t) {
			return t.Length > 1 && t[0] == 'e' && char.IsUpper(t[1]);
		}

		private string Identifier;
		public EnumExpression(string identifier) {
			this.Identifier = identifier;
		}
		public override short Eval(AgamaItemSource env) {
			return (short)env.ItemDef.GetEnumByIdentifier(this.Identifier).Value;
		}
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			try {
				sb.Append(string.Format("\"{0}\"", env.ItemDef.GetEnumByIdentifier(this.Identifier).DisplayName));
			} catch(KeyNotFoundException) {
				sb.Append(this.Identifier);
			}
		}
		public override IEnumerable<string> GetReferencedItems() {
			yield break;
		}
	}




	/// <summary> A function of one argument, written "name()" after its argument. </summary>
	public class FunctionExpression : Rule {
		public static bool IsFunction(string t) {
			return t.Length > 2 && t.EndsWith("()");
		}

		private delegate short FuncDelegate(short arg);
		private static Dictionary<string, FuncDelegate> Functions = new Dictionary<string, FuncDelegate>{
			{ "abs()", delegate(short arg) { return (short)Math.Abs((int)arg); } }
		};

		private string Name;
		private FuncDelegate Func;
		private Rule Argument;
		public FunctionExpression(string name, Rule argument) {
			if(!Functions.TryGetValue(name, out this.Func)) {
				throw new NoSuchFunctionException(string.Format("Unknown function in rule: {0}", name));
			}
			this.Name = name;
			this.Argument = argument;
		}
		public override short Eval(AgamaItemSource env) {
			return this.Func(this.Argument.Eval(env));
		}
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			sb.Append(this.Name.Substring(0, this.Name.Length - 1));
			this.Argument.PrettyPrintInternal(env, 0, sb);
			sb.Append(')');
		}
		public override IEnumerable<string> GetReferencedItems() {
			return this.Argument.GetReferencedItems();
		}
	}




	/// <summary> The first value of an item of the source. </summary>
	public class ItemExpression : Rule {
		private string Name;
		public ItemExpression(string name) {
			this.Name = name;
		}
		public override short Eval(AgamaItemSource env) {
			AgamaItem item;
			try {
				item = env.GetItem(this.Name);
			} catch(KeyNotFoundException) {
				throw new NoSuchVariableException(string.Format("Unknown item in rule: {0}", this.Name));
			}
			return item.GetInt16Val(0);
		}
		/// <summary> Prints the item's quoted description, taken from the definitions so a connection is not read. </summary>
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			if(env.ItemDef.HasItem(this.Name)) {
				sb.Append(env.ItemDef.GetItem(this.Name).GetDescriptionDisplayStringQuoted());
			} else {
				sb.Append(this.Name);
			}
		}
		public override IEnumerable<string> GetReferencedItems() {
			yield return this.Name;
		}
	}




	/// <summary> A unary operator: "!" (logical not) or "~" (bitwise not). </summary>
	public class UnaryExpression : Rule {
		public static bool IsUnaryOperator(string op) {
			return op == "!" || op == "~";
		}

		private const int UnaryPriority = 8;
		private string Symbol;
		private Rule Operand;
		public UnaryExpression(string op, Rule operand) {
			this.Symbol = op;
			this.Operand = operand;
		}
		public override short Eval(AgamaItemSource env) {
			short v = this.Operand.Eval(env);
			return this.Symbol == "!" ? Rule.BoolAsInt16(!Rule.Int16AsBool(v)) : (short)~v;
		}
		public override void PrettyPrintInternal(AgamaItemSource env, int priority, StringBuilder sb) {
			sb.Append(this.Symbol);
			this.Operand.PrettyPrintInternal(env, UnaryPriority, sb);
		}
		public override IEnumerable<string> GetReferencedItems() {
			return this.Operand.GetReferencedItems();
		}
	}
	#endregion
}
