/*
 * Implements the ~= operator, which reports whether a pattern matches anywhere in the input
 * string. An invalid pattern yields null instead of failing.
 */
using System;
using System.Text.RegularExpressions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
  [DoNotUseOutsideAssembly]
  internal class RXTestMethod : RowMethod<bool>, IInsertExpression, IPublicMethod {
    public RXTestMethod()
      : base("~=", "Elteno", MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.String)) {
    }

    protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<bool> result) {
      string input = ((DataValue<string>)arguments[0]).ValidValue;
      string pattern = ((DataValue<string>)arguments[1]).ValidValue;

      try {
        // The regex is built for every row with default options, so matching is case-sensitive.
        var regex = new Regex(pattern);
        result.ValidValue = regex.IsMatch(input);
      }
      catch (ArgumentException) {
        result.SetNullValue();
      }
    }

    public override string Description {
      get { return Resources.RXTestMethod_Description; }
    }

    public override string Section {
      get { return Sections.TextFunctions; }
    }

    public override string DisplayName {
      get { return Resources.RXTestMethod_DisplayName; }
    }

    /// <summary>
    /// The operator name is the text inserted into expressions, with the insertion point at its
    /// start.
    /// </summary>
    public string ExpressionString => Name;

    public int InsertionPoint => 0;

    internal override string QueryOperatorName => Name;
  }
}
