/*
 * A document node that stores a cross-reference to one DataColumn under the ReferencedColumn
 * property name. The column constructor creates the property, the serialization constructor
 * restores it, and GetObjectData writes it back after the base node data.
 */
namespace Elteno.Dxp.Application.Portfolio.DocumentModel;

using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

/// <summary>
/// Represents a reference to a DataColumn.
/// </summary>
[Serializable]
[PersistenceVersion(1, 0)]
[DoNotUseOutsideAssembly]
internal class DataColumnReference : CustomNode
{
	private readonly UndoableCrossReferenceProperty<DataColumn> referencedColumn;

	public DataColumnReference(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		// The readonly field can only be assigned here in the constructor, and the name used must
		// be the one GetObjectData writes under.
		DeserializeProperty(info, context, PropertyNames.ReferencedColumn, out this.referencedColumn);
	}

	public DataColumnReference(DataColumn dataColumn)
	{
		CreateProperty(PropertyNames.ReferencedColumn, out this.referencedColumn, dataColumn);
	}

	public DataColumn ReferencedColumn
	{
		get { return this.referencedColumn.Value; }
		set { this.referencedColumn.Value = value; }
	}

	protected override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		// Base data is written first, matching the constructor that runs the base deserialization
		// before reading this property.
		SerializeProperty(info, context, this.referencedColumn);
	}

    /// <summary>
    /// Provides the property names for this node type.
    /// </summary>
    public sealed class PropertyNames : CustomNode.PropertyNames
    {
        /// <summary>
        /// This string is the key the reference is stored under in persisted data, so changing it
        /// would stop earlier saved nodes from finding their column.
        /// </summary>
        private const string ReferencedColumnPropertyName = "ReferencedColumn";

        /// <summary>
        /// Represents the name of the <see cref="ReferencedColumn"/> property.
        /// </summary>
        public static readonly PropertyName ReferencedColumn =
            CreatePropertyName(ReferencedColumnPropertyName);
    }
}
