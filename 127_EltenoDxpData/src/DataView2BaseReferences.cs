/*
 * Keeps a data view's references to other data in three undoable collections of
 * DataView2Reference, keyed by string, keyed by AxisInformation for over expressions, or listed as
 * source views, along with a read-only qualified name mapper. Each is registered as a node
 * property under a key from PrivatePropertyNames. The default constructor creates them, and the
 * serialization constructor reads them back. GetObjectData writes the same four properties, so all
 * three paths must change together.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Non-public internal class.
	/// </summary>
	[Serializable]
	[Internal.DoNotUseOutsideAssembly]
	[Framework.Persistence.NotPersisted]
	internal class DataView2BaseReferences : Framework.DocumentModel.DocumentNode
	{
		private readonly Framework.DocumentModel.UndoableDictionary<string, NameMappers.DataView2Reference> hierarchyTables;
		private readonly Framework.DocumentModel.UndoableDictionary<Visuals.AxisInformation, NameMappers.DataView2Reference> hierarchyTablesInOverExpressions;
		private readonly Framework.DocumentModel.UndoableList<NameMappers.DataView2Reference> sourceViews;
		private readonly Expressions.QualifiedNameMapper nameMapper;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataView2BaseReferences"/> class.
		/// </summary>
		public DataView2BaseReferences()
		{
			// Each call sets its readonly field, and the key used here must match the key read in
			// the serialization constructor.
			CreateProperty(PrivatePropertyNames.SourceViews, out this.sourceViews);
			CreateProperty(PrivatePropertyNames.AxisToHierarchyTable, out this.hierarchyTables);
			CreateProperty(PrivatePropertyNames.AxisToHierarchyTableInOverExpressions, out this.hierarchyTablesInOverExpressions);
			// The mapper instance is supplied here, and this node keeps that same instance for its
			// lifetime because the field is readonly.
			CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new Expressions.QualifiedNameMapper(), out this.nameMapper);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataView2BaseReferences"/> class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Streaming context.</param>
		public DataView2BaseReferences(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.SourceViews, out this.sourceViews);
			DeserializeProperty(info, context, PrivatePropertyNames.AxisToHierarchyTable, out this.hierarchyTables);
			DeserializeProperty(info, context, PrivatePropertyNames.AxisToHierarchyTableInOverExpressions, out this.hierarchyTablesInOverExpressions);

			// In fragment serialization the mapper is not read from the stream and a new one is
			// created instead. The three reference collections are still deserialized in that
			// case.
			if (context.IsFragmentSerialization())
			{
				CreateReadOnlyProperty(PrivatePropertyNames.NameMapper, new Expressions.QualifiedNameMapper(), out this.nameMapper);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, out this.nameMapper);
			}
		}

		/// <summary>
		/// Gets the name of hierarchy tables.
		/// </summary>
		public Framework.DocumentModel.UndoableDictionary<string, NameMappers.DataView2Reference> HierarchyTables
		{
			get { return this.hierarchyTables; }
		}

		/// <summary>
		/// Gets the hierarchy tables in over expressions
		/// </summary>
		public Framework.DocumentModel.UndoableDictionary<Visuals.AxisInformation, NameMappers.DataView2Reference> HierarchyTablesInOverExpressions
		{
			get { return this.hierarchyTablesInOverExpressions; }
		}

		/// <summary>
		/// Gets the source views.
		/// </summary>
		public Framework.DocumentModel.UndoableList<NameMappers.DataView2Reference> SourceViews
		{
			get { return this.sourceViews; }
		}

		/// <summary>
		/// Gets the qualified name mapper.
		/// </summary>
		public Expressions.QualifiedNameMapper NameMapper
		{
			get { return this.nameMapper; }
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, matching the base(info, context) call that runs before
			// this node's properties are read.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, this.sourceViews);
			SerializeProperty(info, context, this.hierarchyTables);
			SerializeProperty(info, context, this.hierarchyTablesInOverExpressions);

			// Unlike the collections, the read-only mapper is written with its key given
			// explicitly. It pairs with DeserializeReadOnlyProperty under the same NameMapper key.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.NameMapper, this.nameMapper);
		}

		/// <summary>
		/// Hides the base PropertyNames with this node's keys. It is abstract with a protected
		/// constructor, so it only holds the static PropertyName fields.
		/// </summary>
		private new abstract class PrivatePropertyNames : Framework.DocumentModel.DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Each key is created once from its string and shared by both constructors.
			/// </summary>
			public static readonly Framework.DocumentModel.PropertyName AxisToHierarchyTable = CreatePropertyName("AxisToHierarchyTable");
			public static readonly Framework.DocumentModel.PropertyName AxisToHierarchyTableInOverExpressions = CreatePropertyName("AxisToHierarchyTableInOverExpressions");
			public static readonly Framework.DocumentModel.PropertyName SourceViews = CreatePropertyName("SourceViews");
			public static readonly Framework.DocumentModel.PropertyName NameMapper = CreatePropertyName("NameMapper");
		}
	}
}
