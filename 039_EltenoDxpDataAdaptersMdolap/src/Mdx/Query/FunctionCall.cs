using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Adapters.Mdolap.Properties;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Function call
	/// </summary>
	[Serializable]
  internal class FunctionCall : Expression
	{
    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionCall"/> class.
    /// </summary>
    /// <param name="name">The name</param>
    /// <param name="parameters">The parameters</param>
    public FunctionCall(string name, IList<Expression> parameters)
    {
      // A null, empty or whitespace-only name is rejected with an ArgumentException.
      if (string.IsNullOrWhiteSpace(name))
        throw new ArgumentException(Resources.ArgumentExceptionMessage_FunctionCall_Constructor, "name");

      Name = name;
      // Null parameters become an empty list, so Parameters is never null.
      Parameters = parameters ?? new List<Expression>();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="FunctionCall"/> class.
    /// </summary>
    /// <param name="name">The name</param>
    /// <param name="parameters">The parameters</param>
    public FunctionCall(string name, params Expression[] parameters)
      : this(name, new List<Expression>(parameters))
    {
    }

    /// <summary>
    /// Gets or sets a name.
    /// </summary>
    public string Name { get; private set; }

    /// <summary>
    /// Gets function parameters.
    /// </summary>
    public IList<Expression> Parameters { get; private set; }

    /// <summary>
    /// Accepts the specified visitor.
    /// </summary>
    /// <param name="visitor">The visitor</param>
    protected override void AcceptCore(QueryVisitor visitor)
    {
      visitor.Visit(this);
    }

    #region Compare methods
    /// <summary>
    /// Compares this instance to a specified node and indicates whether this instance
    /// precedes, follows, or appears in the same position in the sort order as the specified
    /// node.
    /// </summary>
    /// <param name="right">The node to compare.</param>
    /// <returns></returns>
    protected override int StructuralCompareToCore(AbstractSyntaxTreeNode right)
    {
      int compValue = LexicalCompareTypeWith(right);
      if (compValue != 0)
        return compValue;

      return StructuralCompareTo((FunctionCall) right);
    }

    /// <summary>
    /// Compares this instance to a specified FunctionCall.
    /// </summary>
    /// <param name="right"></param>
    /// <returns></returns>
    private int StructuralCompareTo(FunctionCall right)
    {
      // The name is compared ordinally, so function names differing only in case sort apart;
      // parameters are compared only when the names match.
      int compValue = string.CompareOrdinal(Name, right.Name);
      if (compValue != 0)
        return compValue;

      return MdxCommons.StructuralCompareTo(Parameters, right.Parameters);
    }
    #endregion
	}
}
