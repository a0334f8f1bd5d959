/*
 * Defines a hierarchy column whose definition lives in an owned HierarchyColumnProducer. The
 * Expression getter reads the producer's statement and, when its alias differs from the column
 * name, rewrites the alias to match. The setter stores the new statement on the producer inside a
 * transaction, then rejects cyclic or invalid results. Validity, core-column rebuilds and the
 * Expression and ColumnType property overrides all hang on triggers tied to that producer. The
 * partial-hierarchy operations of IHierarchyColumnImpl throw InvalidOperationException here, and
 * native hierarchy work is passed to ImplementationHierarchy.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
namespace Elteno.Dxp.Data
{
  [PersistenceVersion(10, 0)]
  [Serializable]
  internal sealed class HierarchyColumnImpl : DerivedColumnImpl, IHierarchyColumnImpl
  {
    /// <summary>
    /// Set once, by either constructor, through the read-only property machinery. Producer returns
    /// it, and GetObjectData persists it under the same property name the deserialization
    /// constructor reads.
    /// </summary>
    private readonly HierarchyColumnProducer ownedColumnProducer;
    /// <summary>
    /// Built once for the type by CreateOverridesStatic and shared by every instance through
    /// GetOverrides.
    /// </summary>
    private static readonly DataPropertyContainerOverrides PropertyOverrides = CreateOverridesStatic();

    public new abstract class PropertyNames : DerivedColumnImpl.PropertyNames
    {
      protected PropertyNames()
      {
      }
    }

    private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
    {
      /// <summary>
      /// Key under which the owned producer is registered and serialized. Both constructors and
      /// GetObjectData must use this same name or persisted columns cannot be restored.
      /// </summary>
      public static readonly PropertyName OwnedColumnProducer = DocumentNode.PropertyNames.CreatePropertyName("OwnedColumnProducer");
      protected PrivatePropertyNames()
      {
      }
    }
      
    /// <summary>
    /// The base part is deserialized first, then the owned producer is read back into the readonly
    /// field.
    /// </summary>
    public HierarchyColumnImpl(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.OwnedColumnProducer, out ownedColumnProducer);
    }

    internal HierarchyColumnImpl(string name, HierarchyColumnProducer columnProducer)
      : base(name)
    {
      CreateReadOnlyProperty(PrivatePropertyNames.OwnedColumnProducer, columnProducer, out ownedColumnProducer);
    }

    public override TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor)
    {
      return visitor.Visit(this);
    }
    
    /// <summary>
    /// Both this property and MetaData hand back the same ImplementationHierarchy object, viewed
    /// through different types.
    /// </summary>
    public Data.Cxx.CxxDataHierarchyImpl CxxDataHierarchyImpl 
    { 
      get 
      {
        return ImplementationHierarchy;
      } 
    }

    /// <summary>
    /// Always false, which matches the partial-hierarchy fetch methods below throwing.
    /// </summary>
    public bool IsPartialHierarchy
    { 
      get
      {
        return false;
      } 
    }

    public IDataHierarchyMetaData MetaData {
      get 
      { 
        return ImplementationHierarchy;
      }
    }

    public string Expression
    {
      get
      {
        // A statement that does not parse is returned unchanged rather than rejected. A valid one
        // is returned unchanged only when its alias already equals Name.
        var unmappedExpression = ownedColumnProducer.Expression;
        var parsedHierarchy= HierarchyExpressionParsed.Create(unmappedExpression);
        if (!parsedHierarchy.IsValid)
          return unmappedExpression;
        if (parsedHierarchy.Alias != Name)
        {
          // The renamer rewrites only the parsed tree for this call; the producer keeps its stored
          // text. For example, after the column is renamed to "Geo", the getter yields the same
          // statement with alias Geo while the producer still holds the old alias.
          var visitor = new HierarchyStatementRenamer(Name);
          parsedHierarchy.SyntaxTree.Accept(visitor);
          return new HierarchyExpressionParsed((ParsedHierarchyStatement) visitor.Result).ToString();
        }

        return unmappedExpression;
      }
      set
      {
        // Order matters: SetExpression must run first so that the cycle check and the
        // InternalIsValid test see the new expression. Either check throws out of the setter.
        InternalTransaction(new Executor(() =>
        {
          // make sure to invalidate and notify clients on expression change
          var dataComputationInitiator = RowValues;
          ownedColumnProducer.SetExpression(value);
          VerifyNonCircularExpression();
          if (!InternalIsValid)
          {
            throw new ExpressionException(Localization.FormatInvariant("The expression '{0}' is not valid.", value));
          }
        }));
      }
    }
    
    /// <summary>
    /// It is not valid to call this method for a <see cref="HierarchyColumnImpl"/>
    /// </summary>
    public void EnqueueJobsToFetchMissingSubHierarchies(IList<HierarchyNodeId> nodeIds)
    {
      // An empty list is accepted as a no-op; only a non-empty request throws.
      if (nodeIds.Count > 0)
        throw new System.InvalidOperationException("Attempt to enqueue jobs to fetch missing sub hierarchies on a HierarchyColumnImpl");
    }
    
    /// <summary>
    /// It is not valid to call this method for a <see cref="HierarchyColumnImpl"/>
    /// </summary>
    public ViewHandle QueryForNodes(List<object> path)
    {
      throw new System.InvalidOperationException("Attempt to query for nodes on a HierarchyColumnImpl");
    }

    /// <summary>
    /// It is not valid to call this method for a <see cref="HierarchyColumnImpl"/>
    /// </summary>
    public void AddPartialHierarchyForests(List<Pair<PartialHierarchyNodeId, PartialHierarchyForest>> fetchedForests)
    {
      throw new System.InvalidOperationException("Attempt to add partial hierarchy forests on a HierarchyColumnImpl");
    }

    /// <summary>
    /// It is not valid to call this method for a <see cref="HierarchyColumnImpl"/>
    /// </summary>
    public void FetchMissingSubHierarchiesOnApplicationThread(HierarchyNodeId nodeId)
    {
      throw new System.InvalidOperationException("Attempt to fetch missing sub hierarchies on a HierarchyColumnImpl");
    }

    /// <summary>
    /// It is not valid to call this method for a <see cref="HierarchyColumnImpl"/>
    /// </summary>
    public void MarkNodeAsRetryingAndEnqueueJobToFetchMissingSubHierarchies(HierarchyNodeId nodeId)
    {
      throw new System.InvalidOperationException("Attempt to retry to fetch missing sub hierarchies on a HierarchyColumnImpl");
    }
    
    /// <summary>
    /// Cursor building and the node-to-path mapping are both handled by the native hierarchy.
    /// </summary>
    public IHierarchyCursorBuilder CreateHierarchyCursorBuilder()
    {
      return CxxDataHierarchyImpl.CreateHierarchyCursorBuilder();
    }

    public Dictionary<HierarchyNodeId, List<DistinctDataValue>> BuildNodeIdToPathMapping(HashSet<HierarchyNodeId> nodeIds)
    {
      return CxxDataHierarchyImpl.BuildNodeIdToPathMapping(nodeIds);
    }

    
    internal override DataColumnProducer Producer
    {
      get
      {
        return ownedColumnProducer;
      }
    }
    
    [DoNotUseOutsideAssembly]
    internal override bool IsDerivedColumn
    {
      get { return true; }
    }

    public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
    {
      return Producer.GenerateDataHistory(includeChildProducers);
    }

    /// <summary>
    /// Returns true whatever the capabilities are.
    /// </summary>
    internal override bool KeepWhenReplacingWithExternalTable(Data.Access.Adapters.DataAdapterCapabilities capabilities)
    {
      return true;
    }
    
    /// <summary>
    /// Validity is read from the producer; IsValidTrigger decides when this is recomputed.
    /// </summary>
    internal override ValidationResult IsValidCompute()
    {
      return Producer.IsValid;
    }

    internal override Trigger IsValidTrigger()
    {
        // Combines three sources: changes to the producer's expression, to NameMapper items
        // anywhere under the producer, and to MapperReference reference or properties under it.
        var ownedColumnTrigger = ownedColumnProducer.GetExpressionTrigger();
        //Adding these triggers again, since NameMapper and MapperReference are not using the DataColumn subscribers
        var nameMapperTrigger = Trigger.CreateSubTreeTrigger(ownedColumnProducer, typeof(NameMapper), NameMapper.PropertyNames.Items);
        var mapperReferenceTrigger = Trigger.CreateSubTreeTrigger(ownedColumnProducer, typeof(MapperReference), MapperReference.PropertyNames.Reference, MapperReference.PropertyNames.Properties);
        return Trigger.CreateCompositeTrigger(ownedColumnTrigger, nameMapperTrigger, mapperReferenceTrigger);
    }

    internal override Trigger ComparerTrigger()
    {
      // Requires a DataTable ancestor in the context. For an external table the comparer never
      // triggers; otherwise the base trigger applies. FormatterTrigger below follows the same
      // rule.
      if(Context.GetAncestor<DataTable>().IsExternal)
        return Trigger.NeverTrigger;      
      return base.ComparerTrigger();
    }

    internal override Trigger FormatterTrigger()
    {
      if(Context.GetAncestor<DataTable>().IsExternal)
        return Trigger.NeverTrigger;      
      return base.FormatterTrigger();
    }

    protected override DataColumnType? GetColumnType()
    {
      return DataColumnType.Hierarchy;
    }

    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      base.GetObjectData(info, context);
      SerializeReadOnlyProperty(info, context, PrivatePropertyNames.OwnedColumnProducer, ownedColumnProducer);
    }

    protected override CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn)
    {
      // Ordinal comparison on both expression and name. For example, the same expression under a
      // name changed from "A" to "B" still produces a clone carrying the new Name and current
      // Expression; only when both match is the cached column reused.
      if (!coreColumn.ImplementationHierarchy.Expression.EqualsOrdinal(Expression) || !coreColumn.ImplementationHierarchy.Name.EqualsOrdinal(Name))
        return coreColumn.Clone(Name, Expression);
      return coreColumn;
    }

    protected override Trigger GetCoreColumnTrigger()
    {
      // The core column is refreshed when the producer's Columns or the data property container's
      // Properties change.
      var triggerOnProducerColumns = Trigger.CreatePropertyTrigger(Producer, DataColumnProducer.PropertyNames.Columns);
      var triggerOnPropertys = Trigger.CreatePropertyTrigger(DataPropertyContainer, Elteno.Dxp.Data.DataProperties.DataPropertyContainer.PropertyNames.Properties);
      return Trigger.CreateCompositeTrigger(triggerOnProducerColumns, triggerOnPropertys);
    }

    protected override DataPropertyContainerOverrides GetOverrides()
    {
      return PropertyOverrides;
    }

    protected override IDataPropertiesAccessor GetBackupDataPropertyContainer()
    {
      // This column has no backup property container.
      return null;
    }

    /// <summary>
    /// The static callbacks below are wired into the overrides table and cast the node to this
    /// type; the ColumnType one ignores the node and always answers Hierarchy.
    /// </summary>
    private static DataColumnType DataColumnType_(DocumentNode node)
    {
      return DataColumnType.Hierarchy;
    }

    private static string Expression_(DocumentNode node)
    {
      var self = (HierarchyColumnImpl)node;
      return self.Expression;
    }

    private static Trigger ExpressionTrigger_(DocumentNode node)
    {
      var self = (HierarchyColumnImpl)node;
      // The Expression override refreshes on the producer's expression trigger, so a column rename
      // alone does not fire it.
      return self.ownedColumnProducer.GetExpressionTrigger();
    }

    private static DataPropertyContainerOverrides CreateOverridesStatic()
    {
      var properties = DataColumnImpl.GetDefaultPropertyOverridesStatic();
      // The column type never changes, so a stateless never-trigger suffices.
      properties["ColumnType"] = new DataPropertyOverride<DataColumnType>(DataColumnType_, Trigger.StatelessNeverTrigger);

      var values = DataColumnImpl.GetValuePropertyOverridesStatic();
      // Exposes the Expression getter's result, alias rewritten to the current name, as the
      // Expression value property.
      values["Expression"] = new DataPropertyOverride<string>(Expression_, ExpressionTrigger_);
      return new DataPropertyContainerOverrides(values, properties, containerOverrides);
    }
    
    private void VerifyNonCircularExpression()
    {
      string cycleDescription;
      // The cycle description from the data manager is carried into the thrown CyclicExpression
      // exception.
      if (DataManager.IsCyclicThroughHardDependencies(Producer, out cycleDescription))
        throw ExpressionTypeException.CyclicExpression(cycleDescription);
    }
  }
}
