using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Columns;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Represents the output of a property.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    public sealed class PropertyOutput : DataFunctionOutput
    {
        #region Construction

        [DoNotUseOutsideAssembly]
        internal PropertyOutput(PropertyOutputImpl impl)
            : base(impl)
        {
        }

        private PropertyOutput(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Public members

        /// <returns>The name of the property used to as input for the data function.</returns>
        public string PropertyName
        {
            [ApiVersion("3.1.0")]
            get
            {
                return Impl.PropertyName;
            }
        }

        /// <returns>The  <see cref="DataPropertyClass"/> of the property used to as input for the data function.</returns>
        public DataPropertyClass PropertyClass
        {
            [ApiVersion("3.1.0")]
            get
            {
                return Impl.PropertyClass;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataColumn"/> containing the property or <c>null</c> if the target is not a column.
        /// </summary>
        public DataColumn DataColumn
        {
            [ApiVersion("3.1.0")]
            get
            {
                // A null ResultingProperty yields null, since the property class comes from
                // the container and does not depend on the property existing.
                if (PropertyClass == DataPropertyClass.Column)
                {
                    return ResultingProperty?.GetOwningDataColumn();
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the <see cref="DataTable"/> containing the property or the table containing the column or <c>null</c> if the target is neither a table nor a column.
        /// </summary>
        public DataTable DataTable
        {
            [ApiVersion("3.1.0")]
            get
            {
                if (PropertyClass == DataPropertyClass.Column)
                {
                    // A table property output yields its table directly; a column property output
                    // goes through its column's owning table.
                    return DataColumn?.Context.GetAncestor<DataTable>();
                }
                if (PropertyClass == DataPropertyClass.Table)
                {
                    return ResultingProperty?.GetOwningDataTable();
                }
                return null;
            }
        }

        #endregion

        #region Internal members

        internal override DataFunctionOutputType OutputType
        {
            get
            {
                // Every DataPropertyClass value the output can target must be listed here and in
                // SummaryInformationForDisplay, or the default throws.
                switch (PropertyClass)
                {
                    case DataPropertyClass.Analysis:
                        return DataFunctionOutputType.DocumentProperty;
                    case DataPropertyClass.Column:
                        return DataFunctionOutputType.ColumnProperty;
                    case DataPropertyClass.Table:
                        return DataFunctionOutputType.DataTableProperty;
                    default:
                        throw ExceptionHelper.InvalidOperation("Unknown data property class.");
                }
            }
        }

        internal override string SummaryInformationForDisplay
        {
            get
            {
                string propertyName = PropertyName;
                switch (PropertyClass)
                {
                    case DataPropertyClass.Analysis:
                        return Localization.Format(Properties.Resources.PropertyOutput_DocumentProperty, propertyName);
                    case DataPropertyClass.Column:
                        return Localization.Format(Properties.Resources.PropertyOutput_ColumnProperty, propertyName);
                    case DataPropertyClass.Table:
                        return Localization.Format(Properties.Resources.PropertyOutput_TableProperty, propertyName);
                    default:
                        throw ExceptionHelper.InvalidOperation("Unknown data property class.");
                }
            }
        }

        internal ManagedDataProperty ResultingProperty
        {
            get
            {
                // Null when no reference is stored, for example in an older document that was not
                // fully restored.
                if (PropertyReference == null)
                {
                    return null;
                }
                return PropertyReference.ManagedDataProperty;
            }
        }

        internal NameMappers.PropertyReference PropertyReference
        {
            get
            {
                return Impl.PropertyReference;
            }
        }

        private PropertyOutputImpl Impl
        {
            get
            {
                // Holds because the only constructor that takes an implementation takes a
                // PropertyOutputImpl.
                return ((PropertyOutputImpl)OutputMappingImpl);
            }
        }

        internal override T Accept<T>(IDataFunctionOutputVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <inheritdoc/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion

        #region Public members
        /// <summary>
        /// Represents the names of the public serializable properties.
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DataFunctionOutput.PropertyNames
        {
        }

        /// <summary>
        /// Represents the names of the serializable but not public properties.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
        }
        #endregion
    }
}
