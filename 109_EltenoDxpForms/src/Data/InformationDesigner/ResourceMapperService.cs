/*
 * Turns information-model enum values into localized display names and icons for the designer UI,
 * parses join-type display names back into enum values, and builds user-facing error details from
 * exceptions. All of the mapping and error methods are static and need no instance. An instance
 * owns only an ImageList. GetImageKey fills that list lazily, one image per icon key, and Images
 * exposes it to controls. Dispose releases the list and sets the field to null, so no instance
 * member should be used after disposal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// This class takes care of mappings from IDL resources to alias that should
    /// be shown in the User Interface.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ResourceMapperService : IDisposable
    {
        /// <summary>
        /// Owned by this instance and grown only through GetImageKey. It becomes null after
        /// Dispose, so any later GetImageKey call would dereference null.
        /// </summary>
        private ImageList imageList;

        /// <summary>
        /// Initializes a new instance of the ResourceMapperService class.
        /// </summary>
        public ResourceMapperService()
        {
            imageList = new ImageList();
            // This is set before any image is added. ImageList defaults to a lower colour depth,
            // which would drop alpha transparency from icons added later.
            imageList.ColorDepth = ColorDepth.Depth32Bit;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the cached bitmaps and clears the field. After this, Images returns null.
        /// </summary>
        public void Dispose()
        {
            imageList.Dispose();
            imageList = null;
        }

        #endregion IDisposable Members

        /// <summary>
        /// Gets a currently cached list of bitmaps. Meaningful list contents cannot be guaranteed
        /// until after a call to <see cref="GetImageKey"/>.
        /// </summary>
        public ImageList Images
        {
            // Returns the same list that GetImageKey fills, so a control bound to it sees icons
            // appear as items are keyed. It returns null after Dispose.
            get { return imageList; }
        }

        /// <summary>
        /// Gets the human readable and Information Designer UI suitable name for a matter elementType.
        /// </summary>
        /// <param name="elementType">Element Type.</param>
        /// <param name="toLowerCase">Indicates whether the display name should be returned in lower case.</param>
        /// <returns>Display name for element type in suitable user interface language.</returns>
        public static string GetDisplayName(ElementType elementType, bool toLowerCase)
        {
            // Delegates to the single-argument ElementType overload, which falls back to the enum
            // name for unlisted values. Lowercasing uses the invariant culture, so a display name
            // of "Folder" becomes "folder" whatever the current UI culture.
            string displayName = GetDisplayName(elementType);
            return toLowerCase ? displayName.ToLowerInvariant() : displayName;
        }

        /// <summary>Gets the display name for a querypath element type.</summary>
        /// <param name="elementType">DataSourceItemType.</param>
        /// <param name="toLowerCase">Indicates whether the display name should be returned in lower case.</param>
        /// <returns>Display name for querypath element type.</returns>
        public static string GetDisplayName(DataSourceItemType elementType, bool toLowerCase)
        {
            // Delegates to the single-argument DataSourceItemType overload. That overload throws
            // for unlisted values instead of falling back, so this overload throws too.
            string displayName = GetDisplayName(elementType);
            return toLowerCase ? displayName.ToLowerInvariant() : displayName;
        }

        /// <summary>Gets the display name for a querypath element category.</summary>
        /// <param name="itemType">Element type.</param>
        /// <returns>Display name for querypath element category.</returns>
        public static string GetDisplayName(DataSourceItemType itemType)
        {
            // Unlike the other display-name overloads, this one returns the raw resource strings
            // without Localization.Format. It throws NotSupported for any value not listed here,
            // rather than returning the enum name.
            switch (itemType)
            {
                case DataSourceItemType.DataSourceSchema:
                    return Resources.DataSourceSchemaDisplayName;
                case DataSourceItemType.DataSourceCatalog:
                    return Resources.DataSourceCatalogDisplayName;
                case DataSourceItemType.DataSourceTable:
                    return Resources.DataSourceTableDisplayName;
                case DataSourceItemType.DataSourceTableAlias:
                    return Resources.DataSourceTableAliasDisplayName;
                case DataSourceItemType.DataSourceProcedure:
                    return Resources.DataSourceProcedureDisplayName;
                case DataSourceItemType.DataSourceColumn:
                    return Resources.DataSourceColumnDisplayName;
                case DataSourceItemType.DataSourceProcedureColumn:
                    return Resources.DataSourceProcedureColumnDisplayName;
                default:
                    throw ExceptionHelper.NotSupported("{0} is not a supported data source item tyep", itemType);
            }
        }

        /// <summary>
        /// Gets the type specific icon.
        /// </summary>
        /// <param name="dataType">Column element data type.</param>
        /// <returns>Type specific icon.</returns>
        public static Bitmap GetDataTypeIcon(ColumnElementDataType dataType)
        {
            // Several data types share one icon: Integer and LongInteger share the integer icon,
            // and Currency, SingleReal and Real share the real icon. Any unlisted value throws, so
            // callers never receive a null bitmap from this method.
            switch (dataType)
            {
                case ColumnElementDataType.String:
                    return Resources.ColumnString;
                case ColumnElementDataType.Boolean:
                    return Resources.ColumnBoolean;
                case ColumnElementDataType.Integer:
                case ColumnElementDataType.LongInteger:
                    return Resources.ColumnInteger;
                case ColumnElementDataType.Currency:
                case ColumnElementDataType.SingleReal:
                case ColumnElementDataType.Real:
                    return Resources.ColumnReal;
                case ColumnElementDataType.Date:
                    return Resources.ColumnDate;
                case ColumnElementDataType.Time:
                    return Resources.ColumnTime;
                case ColumnElementDataType.DateTime:
                    return Resources.ColumnDateTime;
                case ColumnElementDataType.Clob:
                    return Resources.ColumnClob;
                case ColumnElementDataType.Blob:
                    return Resources.ColumnBlob;
                default:
                    throw ExceptionHelper.NotSupported("{0} is a datatype without an icon", dataType);
            }
        }

        /// <summary>
        /// Gets the human readable display name for a joinconditiontype.
        /// </summary>
        /// <param name="joinConditionType">Join condition type.</param>
        /// <returns>Display name.</returns>
        public static string GetDisplayName(JoinConditionType joinConditionType)
        {
            // Each listed value passes its resource through Localization.Format with no arguments.
            // Unlisted values fall back to their enum identifier text.
            switch (joinConditionType)
            {
                case JoinConditionType.InnerJoin:
                    return Localization.Format(Resources.IsJoinConditionTypeInnerJoin);
                case JoinConditionType.LeftOuterJoin:
                    return Localization.Format(Resources.IsJoinConditionTypeLeftOuterJoin);
                case JoinConditionType.RightOuterJoin:
                    return Localization.Format(Resources.IsJoinConditionTypeRightOuterJoin);
                case JoinConditionType.FreehandJoin:
                    return Localization.Format(Resources.IsJoinConditionTypeFreehandJoin);
                default:
                    return joinConditionType.ToString();
            }
        }

        /// <summary>
        /// Parses the join condition type display name to enum.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <returns>Matching enum value.</returns>
        public static Enum ParseDisplayName(string displayName)
        {
            // A null or empty name is rejected before any comparison. Matching uses string ==,
            // which is ordinal and case-sensitive, against the raw resource strings rather than
            // the Localization.Format output. The result is returned as a boxed Enum, so callers
            // must cast it to JoinConditionType.
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            if (Resources.IsJoinConditionTypeInnerJoin == displayName)
            {
                return JoinConditionType.InnerJoin;
            }
            else if (Resources.IsJoinConditionTypeLeftOuterJoin == displayName)
            {
                return JoinConditionType.LeftOuterJoin;
            }
            else if (Resources.IsJoinConditionTypeRightOuterJoin == displayName)
            {
                return JoinConditionType.RightOuterJoin;
            }
            else if (Resources.IsJoinConditionTypeFreehandJoin == displayName)
            {
                return JoinConditionType.FreehandJoin;
            }
            // Any text that matches none of the four resources ends here, including the enum-name
            // fallback that GetDisplayName produces for unlisted join types.
            throw new ArgumentException("The display name is not a valid resource string or parse has not yet been implemented for it.");
        }

        /// <summary>
        /// Gets the displayname for an externaldatatype.
        /// </summary>
        /// <param name="dataType">External data type.</param>
        /// <returns>Display name.</returns>
        public static string GetDisplayName(ExternalDataType dataType)
        {
            // Undefined maps to the "unknown" resource text. Other unlisted values fall back to
            // their enum identifier.
            switch (dataType)
            {
                case ExternalDataType.String:
                    return Localization.Format(Resources.IsJdbcDataTypeString);
                case ExternalDataType.Integer:
                    return Localization.Format(Resources.IsJdbcDataTypeInteger);
                case ExternalDataType.Real:
                    return Localization.Format(Resources.IsJdbcDataTypeReal);
                case ExternalDataType.Date:
                    return Localization.Format(Resources.IsJdbcDataTypeDate);
                case ExternalDataType.Time:
                    return Localization.Format(Resources.IsJdbcDataTypeTime);
                case ExternalDataType.DateTime:
                    return Localization.Format(Resources.IsJdbcDataTypeDateTime);
                case ExternalDataType.Clob:
                    return Localization.Format(Resources.IsJdbcDataTypeClob);
                case ExternalDataType.Blob:
                    return Localization.Format(Resources.IsJdbcDataTypeBlob);
                case ExternalDataType.Undefined:
                    return Localization.Format(Resources.IsJdbcDataTypeUnknown);
                default:
                    return dataType.ToString();
            }
        }

        /// <summary>
        /// Gets the human readable name of an ElementType equivalent.
        /// </summary>
        /// <param name="elementType">Element type.</param>
        /// <returns>Display name.</returns>
        public static string GetDisplayName(ElementType elementType)
        {
            // GetErrorDetails uses the Folder entry of this mapping, lowercased, when it reports a
            // non-empty folder.
            switch (elementType)
            {
                case ElementType.Folder:
                    return Localization.Format(Resources.FolderElementDisplayName);
                case ElementType.Column:
                    return Localization.Format(Resources.ColumnElementDisplayName);
                case ElementType.Procedure:
                    return Localization.Format(Resources.ProcedureElementDisplayName);
                case ElementType.InformationLink:
                    return Localization.Format(Resources.InformationLinkElementDisplayName);
                case ElementType.Filter:
                    return Localization.Format(Resources.FilterElementDisplayName);
                case ElementType.Join:
                    return Localization.Format(Resources.JoinElementDisplayName);
                case ElementType.DataSource:
                    return Localization.Format(Resources.DataSourceElementDisplayName);
                default:
                    return elementType.ToString();
            }
        }

        /// <summary>
        /// Gets the string resource for a procedure type.
        /// </summary>
        /// <param name="procType">Procedure type.</param>
        /// <returns>Str.</returns>
        public static string GetDisplayName(ProcedureType procType)
        {
            // Only Pre, Post and Query have localized text. Any other value is shown as its enum
            // identifier.
            switch (procType)
            {
                case ProcedureType.Pre:
                    return Localization.Format(Resources.IsProcedureTypePre);
                case ProcedureType.Post:
                    return Localization.Format(Resources.IsProcedureTypePost);
                case ProcedureType.Query:
                    return Localization.Format(Resources.IsProcedureTypeQuery);
                default:
                    return procType.ToString();
            }
        }

        /// <summary>
        /// Puts the icon into the image list if necessary and returns its key to allow getting the image from the image list.
        /// </summary>
        /// <param name="item">Item.</param>
        /// <returns>Key.</returns>
        public string GetImageKey(CachedItem item)
        {
            // Wraps the lookup in a timing block, which the using statement closes on every return
            // path.
            using (Timing.BeginBlock("ResourceMapperService.GetImageKey"))
            {
                // The check by key means each icon key is added at most once. Later items that
                // share a key reuse the first bitmap stored under it, and their own Icon getter is
                // never called.
                if (!imageList.Images.ContainsKey(item.IconKey))
                {
                    Bitmap icon = item.Icon;
                    // When Icon is null, nothing is added but the key is still returned, so a
                    // control using that key finds no image. The next call with the same key tries
                    // again, because the key is still absent from the list.
                    if (icon != null)
                    {
                        imageList.Images.Add(item.IconKey, icon);
                    }
                }
                return item.IconKey;
            }
        }

        /// <summary>
        /// Gets additional details for the user about an error situation.
        /// </summary>
        /// <param name="ex">Exception thrown.</param>
        /// <param name="node">Node that was being acted upon when exception was thrown.</param>
        /// <returns>Descriptive text suitable for user.</returns>
        /// <exception cref="ArgumentNullException">ex is null.</exception>
        // ReSharper disable once CyclomaticComplexity
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Multiple individual messages based on various combinations of error conditions.")]
        public static string GetErrorDetails(Exception ex, CachedItem node)
        {
            // The exception is mandatory; node may be null, and every node-based argument below
            // falls back to the unknown-node text.
            Robustness.ValidateArgumentNotNull("ex", ex);
            // Precomputed for the branches that name the node. Other branches use the lowercased
            // type display name or the node path, each with the same unknown-node fallback.
            string nodeName = node != null ? node.Name : Resources.IsUnknownNode;
            InformationModelException imex = ex as InformationModelException;
            // This stays empty for fault codes not listed below and for exceptions not handled
            // here. Callers therefore get an empty string rather than null when no detail applies.
            string errorDetail = string.Empty;
            // Each branch picks one resource by fault code. Only the argument differs between
            // branches: the node name, the lowercased node type, the node path, or nothing.
            if (imex != null)
            {
                if (imex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
                {
                    errorDetail = Resources.IsExUnauthorizedError;
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidElementId)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidElementIdError, node != null ? node.TypeDisplayName.ToLowerInvariant() : Resources.IsUnknownNode);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.ValidationError)
                {
                    // A validation fault whose ValidationFaultCode is exactly "IncompleteJoinPath"
                    // gets a fixed message with no node information. Any other validation fault
                    // names the node type instead.
                    if ("IncompleteJoinPath" == imex.ValidationFaultCode)
                    {
                        errorDetail = Resources.IsExValidationErrorIncompleteJoinPath;
                    }
                    else
                    {
                        errorDetail = Localization.Format(Resources.IsExValidationError, node != null ? node.TypeDisplayName.ToLowerInvariant() : Resources.IsUnknownNode);
                    }
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidExpression)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidExpressionError, nodeName);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidDataSourceId)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidDataSourceIdError, nodeName);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidDataSourceName)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidDataSourceNameError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidDataSourceItem)
                {
                    // This branch reports the node path rather than its name, so the user can see
                    // where in the source tree the invalid item sits.
                    errorDetail = Localization.Format(Resources.IsExInvalidDataSourceItemError, node != null ? node.Path : Resources.IsUnknownNode);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.NullArgument)
                {
                    errorDetail = Localization.Format(Resources.IsExNullArgumentError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidArgument)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidArgumentError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.FolderNotEmpty)
                {
                    // Inserts the folder type name produced by GetDisplayName(ElementType.Folder,
                    // true), so the message reads with the lowercase localized word.
                    errorDetail = Localization.Format(Resources.IsExFolderNotEmptyError, GetDisplayName(ElementType.Folder, true));
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.DataSourceError)
                {
                    errorDetail = Localization.Format(Resources.IsExDataSourceError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.ConflictingName)
                {
                    errorDetail = Localization.Format(Resources.IsExConflictingNameError, nodeName);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidElementType)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidElementTypeError, node != null ? node.TypeDisplayName.ToLowerInvariant() : Resources.IsUnknownNode);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.NoSuchPrincipal)
                {
                    errorDetail = Localization.Format(Resources.IsExNoSuchPrincipalError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.NoWritableDataSource)
                {
                    errorDetail = Localization.Format(Resources.IsExNoWritableDataSourceError, nodeName);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.NoDataSourceCredentials)
                {
                    errorDetail = Localization.Format(Resources.IsExNoDataSourceCredentialsError, nodeName);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.FileNotFound)
                {
                    errorDetail = Localization.Format(Resources.IsExFileNotFoundError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.InvalidJobId)
                {
                    errorDetail = Localization.Format(Resources.IsExInvalidJobIdError);
                }
                else if (imex.FaultCode == InformationModelExceptionFaultCode.IncompleteJoinPath)
                {
                    errorDetail = Localization.Format(Resources.IsExIncompleteJoinPath, nodeName);
                }
            }
            else
            {
                // An ImportException that wraps an InformationModelException is unwrapped and
                // handled by a recursive call. The recursion goes one level only, because the
                // inner exception takes the first branch. Any other exception, including an
                // ImportException with a different inner exception, yields the empty string.
                if (ex is ImportException && ex.InnerException is InformationModelException)
                {
                    return GetErrorDetails(ex.InnerException, node);
                }
            }
            // Returns the selected detail text, or the empty string when no branch matched.
            return errorDetail;
        }
    }
}
