/*
 * Parses postfix rule strings with Rule.Parse, evaluates them against a default environment from
 * item definition 1, and runs RulesEngine.CheckRules over all its items, which yields one message
 * per broken rule. Unknown functions and stray operands fail at parse time, while unknown item
 * names fail only when a rule is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorriZo;
using Xunit;

namespace NorriZo.Tests {

  /// <summary>The rule language and Check Rules on the shipped definitions.</summary>
  public class RuleTests {

    static AgamaItemEnvironment NewEnv() {
      return AgamaItemDef.GetItemDef(1).NewDefaultPersistentEnvironment();
    }

    static List<string> Check(AgamaItemEnvironment env) {
      // Listed so the tests can count the messages and index them.
      return RulesEngine.CheckRules(env.GetAllItems()).ToList();
    }

    [Fact]
    public void MalformedRulesAreRefusedWhenParsed() {
      Assert.Throws<NoSuchFunctionException>(() => Rule.Parse("pPurgeTime sqrt()"));
      // Two operands with no operator between them are refused with ArgumentException.
      Assert.Throws<ArgumentException>(() => Rule.Parse("pPurgeTime pTrimOffset"));
    }

    [Fact]
    public void UnknownItemThrowsWhenEvaluatedAndCheckRulesReportsIt() {
      var env = NewEnv();
      Assert.Throws<NoSuchVariableException>(() => Rule.Parse("pNoSuchItem 1 ==").Eval(env));
      // A default file lacks the controller's servo-enabled variables that one rule names.
      var messages = Check(env);
      Assert.Single(messages);
      Assert.Contains("vServoEnabledFGRDamper", messages[0]);
    }

    [Fact]
    public void EvaluationAndPrettyPrintFollowTheTokens() {
      var env = NewEnv();
      Assert.Equal(1, Rule.Parse("").Eval(env));
      Assert.Equal(7, Rule.Parse("-7 abs()").Eval(env));
      // ~ is the bitwise complement, so 0 gives -1.
      Assert.Equal(-1, Rule.Parse("0 ~").Eval(env));
      Assert.Equal(1, Rule.Parse("eFuelTypeOil pFuel2Type ==").Eval(env));
      // Postfix: 10 4 - gives 6, then 6 2 / gives 3.
      Assert.Equal(3, Rule.Parse("10 4 - 2 /").Eval(env));
      Assert.Equal("10 - 4 - 2", Rule.Parse("10 4 - 2 -").PrettyPrint(env));
      // A left-leaning chain prints without parentheses, and a right operand that is itself a
      // subtraction gets them.
      Assert.Equal("10 - (4 - 2)", Rule.Parse("10 4 2 - -").PrettyPrint(env));
      // Item names print as quoted descriptions, and the enum identifier eFuelTypeOil prints as
      // "Oil".
      Assert.Equal("!(\"Ignition trials\" > 3)", Rule.Parse("pIgnitionTrials 3 > !").PrettyPrint(env));
      Assert.Equal("abs(\"Trim offset (%)\" - 1) <= \"Oil\"", Rule.Parse("pTrimOffset 1 - abs() eFuelTypeOil <=").PrettyPrint(env));
      // Referenced items come in order of appearance, with constants left out.
      Assert.Equal(new[] { "pTrimOffset", "pFGRDelay" }, Rule.Parse("pTrimOffset ! pFGRDelay abs() &&").GetReferencedItems().ToArray());
    }

    [Fact]
    public void CheckRulesReportsEachBrokenRuleOnce() {
      var env = NewEnv();
      env.GetItem("pPurgeTime").SetStringValue(0, "10");          // plain comparison
      env.GetItem("pTrimOffset").SetStringValue(0, "-6.0");       // abs()
      env.GetItem("pFuel1Type").SetStringValue(0, "1");           // enum identifier: both fuels oil
      env.GetItem("pIgnitionTrials").SetStringValue(0, "4");      // unary !
      env.GetItem("pFGRDelay").SetStringValue(0, "10");           // servo-enabled variable
      var fgr = AgamaItemDef.GetItemDef(1).GetNewItem("vServoEnabledFGRDamper");
      // With the variable present, the FGR rule can be evaluated instead of reporting a missing
      // name.
      env.PutItem(fgr);
      var messages = Check(env);
      Assert.Equal(5, messages.Count);
      foreach (var name in new[] { "pPurgeTime", "pTrimOffset", "pFuel1Type", "pIgnitionTrials", "pFGRDelay" }) {
        var desc = env.GetItem(name).GetDescriptionDisplayStringQuoted();
        Assert.Contains(messages, m => m.Contains(desc));
      }
      fgr.SetStringValue(0, "1");
      // With the variable set to 1 the FGR rule passes, leaving the other four broken rules.
      Assert.Equal(4, Check(env).Count);
    }
  }
}
