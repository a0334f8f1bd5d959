/*
 * Holds one join condition: a join kind, an ordered list of columns and a free-text expression.
 * Instances come either from plain values or from the SOAP service's join condition object.
 * ToInternalJoinCondition turns them back into that service shape. The nested JoinConditionTypes
 * class maps the enum to and from the service's strings in both directions, so a round trip keeps
 * the kind and the column order.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
  internal sealed class JoinCondition
  {
    private readonly JoinConditionType joinType;
    /// <summary>
    /// Built once in the constructors and handed out through JoinColumns; the column order given at
    /// construction is kept.
    /// </summary>
    private readonly ImmutableList<DataSourceIColumn> joinColumns;
    private readonly string freehandExpression;
    
    internal JoinCondition(JoinConditionType joinType, IEnumerable<DataSourceIColumn> joinColumns, string freehandExpression)
    {
      this.joinType = joinType;
      // The builder starts from an empty array, so the list holds exactly the columns passed in,
      // in their order.
      var joinColumnsBuilder = new ImmutableListBuilder<DataSourceIColumn>(new DataSourceIColumn[] {});
      joinColumnsBuilder.AddRange(joinColumns);
      this.joinColumns = joinColumnsBuilder.Build();
      this.freehandExpression = freehandExpression;
    }
    [DoNotUseOutsideAssembly]
    internal JoinCondition(Services.ZalviniaSoapServices.JoinCondition cond)
    {
      // ValueOf throws ArgumentException when the service sends a join type string it does not
      // recognise, so construction fails instead of producing an unknown kind.
      joinType = JoinConditionTypes.ValueOf(cond.joinType);
      var joinColumnsBuilder = new ImmutableListBuilder<DataSourceIColumn>(new DataSourceIColumn[] {});
      // A missing column array from the service gives an empty list rather than a null one.
      if (cond.joinColumns != null)
      {
        foreach (DataSourceElementPath dp in cond.joinColumns)
        {
          // Each path is turned into a data source item and cast to a column, so a path that
          // resolves to anything other than a column throws InvalidCastException.
          joinColumnsBuilder.Add((DataSourceIColumn)DataSourceItem.Create(dp));
        }
      }
      joinColumns = joinColumnsBuilder.Build();
      // A null expression from the service is stored as an empty string, so FreehandExpression
      // never returns null for conditions built this way.
      freehandExpression = cond.freehandExpression ?? string.Empty;
    }

    public IList<DataSourceIColumn> JoinColumns
    {
      get { return joinColumns; }
    }

    public JoinConditionType JoinConditionType
    {
      get { return joinType; }
    }

    public string FreehandExpression
    {
      get { return freehandExpression; }
    }

    [DoNotUseOutsideAssembly]
    internal Services.ZalviniaSoapServices.JoinCondition ToInternalJoinCondition()
    {
      Services.ZalviniaSoapServices.JoinCondition cond = new Services.ZalviniaSoapServices.JoinCondition();
      cond.joinType = JoinConditionTypes.ToString(joinType);
      // The array is sized from the list so each column's path lands at the same index it held in
      // joinColumns.
      DataSourceElementPath[] paths = new DataSourceElementPath[joinColumns.Count];
      int index = 0;
      foreach (DataSourceIColumn col in joinColumns)
      {
        paths[index] = col.ToDataSourceElementPath();
        index++;
      }
      cond.joinColumns = paths;
      cond.freehandExpression = freehandExpression;
      return cond;
    }

    [DoNotUseOutsideAssembly]
    private static class JoinConditionTypes
    {
      private const string InnerJoin = "InnerJoin";
      private const string LeftOuterJoin = "LeftOuterJoin";
      private const string RightOuterJoin = "RightOuterJoin";
      private const string FreehandJoin = "FreehandJoin";

      /// <summary>
      /// The match ignores case, so "innerjoin" and "INNERJOIN" both give InnerJoin; a null string
      /// matches none of the four names and ends in the exception below.
      /// </summary>
      internal static JoinConditionType ValueOf(string s)
      {
        if (string.Equals(InnerJoin, s, StringComparison.InvariantCultureIgnoreCase))
        {
          return JoinConditionType.InnerJoin;
        }
        if (string.Equals(LeftOuterJoin, s, StringComparison.InvariantCultureIgnoreCase))
        {
          return JoinConditionType.LeftOuterJoin;
        }
        if (string.Equals(RightOuterJoin, s, StringComparison.InvariantCultureIgnoreCase))
        {
          return JoinConditionType.RightOuterJoin;
        }
        if (string.Equals(FreehandJoin, s, StringComparison.InvariantCultureIgnoreCase))
        {
          return JoinConditionType.FreehandJoin;
        }
        throw new ArgumentException("Invalid join type.");
      }
      /// <summary>
      /// Always emits the exact casing of the constants, and returns null for any enum value
      /// outside the four handled kinds.
      /// </summary>
      internal static string ToString(JoinConditionType joinType)
      {
        if (joinType == JoinConditionType.InnerJoin)
        {
          return InnerJoin;
        }
        else if (joinType == JoinConditionType.LeftOuterJoin)
        {
          return LeftOuterJoin;
        }
        else if (joinType == JoinConditionType.RightOuterJoin)
        {
          return RightOuterJoin;
        }
        else if (joinType == JoinConditionType.FreehandJoin)
        {
          return FreehandJoin;
        }
        return null;
      }
    }
  }
}
