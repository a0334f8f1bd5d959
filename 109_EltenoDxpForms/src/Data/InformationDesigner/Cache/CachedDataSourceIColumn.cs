/*
 * Gives column and procedure-column cache entries a data type, read from the wrapped data source
 * item after its attributes have been loaded. The type then picks both the icon key and the bitmap
 * shown for the column. Columns are always leaves, and subclasses cannot change that.
 */
using System;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Parameter = Elteno.Dxp.Data.InformationModel.Parameter;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
    /// <summary>
    /// Base class for cached data source columns and procedure columns.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal abstract class CachedDataSourceIColumn : CachedDataSourceItem<DataSourceIColumn>
    {
        /// <summary>
        /// Used when the parent cache entry is already known, so the base does not have to work it
        /// out later from the item's path.
        /// </summary>
        protected CachedDataSourceIColumn(InformationModelCache cache, DataSourceIColumn item, CachedDataSourceItem parent, string typeDisplayName) :
            base(cache, item, parent, typeDisplayName)
        {
        }

        /// <summary>
        /// Leaves the parent unset; the base class resolves it on first access to Parent.
        /// </summary>
        protected CachedDataSourceIColumn(InformationModelCache cache, DataSourceIColumn item, string typeDisplayName) :
            base(cache, item, typeDisplayName)
        {
        }

        public sealed override bool CanHaveChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Attributes are fetched on demand, so reading this can trigger a call to the manager the
        /// first time.
        /// </summary>
        public ExternalDataType DataType
        {
            get
            {
                LoadIfNecessary();
                return Build().DataType;
            }
        }

        /// <summary>
        /// Uses the enum member name as the key, for example "DateTime". Like DataType, reading it
        /// loads the item's attributes if they are not loaded yet.
        /// </summary>
        public sealed override string IconKey
        {
            get { return DataType.ToString(); }
        }

        /// <summary>
        /// Several data types share a bitmap: Integer and LongInteger, and Currency, Real and
        /// SingleReal. Undefined gets its own icon.
        /// </summary>
        public sealed override System.Drawing.Bitmap Icon
        {
            get
            {
                switch (DataType)
                {
                    case ExternalDataType.Boolean:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnBoolean;
                    case ExternalDataType.String:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnString;
                    case ExternalDataType.Integer:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnInteger;
                    case ExternalDataType.LongInteger:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnInteger;
                    case ExternalDataType.Currency:
                    case ExternalDataType.Real:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnReal;
                    case ExternalDataType.SingleReal:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnReal;
                    case ExternalDataType.Date:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnDate;
                    case ExternalDataType.Time:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnTime;
                    case ExternalDataType.DateTime:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnDateTime;
                    case ExternalDataType.Clob:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnClob;
                    case ExternalDataType.Blob:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnBlob;
                    case ExternalDataType.Undefined:
                        return global::Elteno.Dxp.Forms.Properties.Resources.ColumnUnknown;
                    default:
                        // Any enum value without a case here ends up in this branch, so a newly
                        // added data type needs its own case before its icon can be shown.
                        throw ExceptionHelper.NotSupported("{0} is a datatype without an icon", DataType);
                }
            }
        }
    }
}
