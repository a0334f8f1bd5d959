/*
 * Represents a join between exactly two tables as an element of the information model. It is built
 * either from the service's Join object or from explicit tables, condition and element metadata.
 * ToInternalElement converts it back, letting the base class fill the shared element fields and
 * then adding the two table paths, the converted JoinCondition and the default-join flag.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
  internal sealed class JoinElement : InformationModelElement
  {
    private readonly DataSourceITable targetTable1;
    private readonly DataSourceITable targetTable2;
    private readonly JoinCondition joinCondition;
    private readonly bool defaultJoin;

    [DoNotUseOutsideAssembly]
    internal JoinElement(Join join)
      : base(join)
    {
      // Expects the service to send at least two target tables; only the first two are read, and
      // each must resolve to a table or the cast throws.
      targetTable1 = (DataSourceITable)DataSourceItem.Create(join.targetTables[0]);
      targetTable2 = (DataSourceITable)DataSourceItem.Create(join.targetTables[1]);
      joinCondition = new JoinCondition(join.joinCondition);
      defaultJoin = join.defaultJoin;
    }

    internal JoinElement(DataSourceITable targetTable1, DataSourceITable targetTable2, JoinCondition joinCondition, bool isDefaultJoin, Guid id, string name, string description, IDictionary<string, string> properties, Guid parentId)
      : base(id, name, description, properties, parentId)
    {
      this.targetTable1 = targetTable1;
      this.targetTable2 = targetTable2;
      this.joinCondition = joinCondition;
      this.defaultJoin = isDefaultJoin;
    }

    public override ElementType ElementType
    {
      get { return ElementType.Join; }
    }

    public DataSourceITable TargetTable1
    {
      get { return targetTable1; }
    }

    public DataSourceITable TargetTable2
    {
      get { return targetTable2; }
    }

    public JoinCondition JoinCondition
    {
      get { return joinCondition; }
    }

    public bool IsDefaultJoin
    {
      get { return this.defaultJoin; }
    }

    [DoNotUseOutsideAssembly]
    internal override IMElement ToInternalElement()
    {
      Join join = new Join();
      // The base class fills the common element fields on the new Join before the join-specific
      // fields are set.
      this.ToInternalElement(join);
      // Table 1 always goes to index 0 and table 2 to index 1, matching the order the service
      // constructor reads them.
      DataSourceElementPath[] paths = new DataSourceElementPath[2];
      paths[0] = this.targetTable1.ToDataSourceElementPath();
      paths[1] = this.targetTable2.ToDataSourceElementPath();
      join.targetTables = paths;
      join.joinCondition = joinCondition.ToInternalJoinCondition();
      join.defaultJoin = defaultJoin;
      return join;
    }
  }
}
