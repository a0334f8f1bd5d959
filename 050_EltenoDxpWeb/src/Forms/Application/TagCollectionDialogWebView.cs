/*
 * Lets a client create or edit a tag collection, a tags column in one of the document's data
 * tables, and close the view when done. The client sends modify calls (AddTagCollection,
 * EditTagCollection, Cancel) and can first ask ValidateCollectionName, which returns JSON with an
 * isValid flag and a short message key. Both paths vet names the same way: normalize the name,
 * reject empty names, reserved prefixes, names over NameString.MaxLength and invalid names, then
 * check it against the table's column names. Modify paths report rejections as error notifications
 * and apply changes inside data transactions. After an add or edit, whether or not it succeeded,
 * and on cancel, the view calls the removal callback supplied at construction.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Web.Forms.Application
{
    [DoNotUseOutsideAssembly]
    internal sealed class TagCollectionDialogWebView : WebView<TagPanel>
    {
        #region Constructors

        /// <summary>
        /// Constructs a new <see cref="TagCollectionDialogWebView"/>.
        /// </summary>      
        public TagCollectionDialogWebView(TagPanel model, Action<TagCollectionDialogWebView> removeFromParentAndDispose, ITagCollectionDialogSettings settings)
            : base(model)
        {
            this.removeFromParentAndDispose = removeFromParentAndDispose;
            this.settings = settings;
            // The DataManager is captured once here and serves every modify call, while
            // InvokeReadImpl reads the document through the snapshot node it is given.
            dataManager = this.Model.Context.GetAncestor<Document>().Data;
        }

        #endregion

        #region Api for derived classes to override

        /// <summary>
        /// Execute a modify context command using the provided arguments.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            // The three method checks are separate ifs, not else-ifs. After Add or Edit finishes,
            // control still reaches base.InvokeModifyImpl with the same method name, because only
            // Cancel returns early.
            if ("AddTagCollection".Equals(method, StringComparison.Ordinal))
            {
                var arguments = IModifyCallAddTagCollection.FromJson(args);
                string tableName = Robustness.ValidateNotNullOrEmpty(arguments.TableName);
                var table = dataManager.Tables[tableName];

                // Passing null as the old name means any existing column whose name matches the
                // normalized name is a conflict.
                if (IsValidTagCollectionNameAndNotification(table, arguments.CollectionName, null))
                {
                    //Create and add the column under a progress operation.
                    var progressService = Model.Context.GetService<ProgressService>();
                    // A canceled progress operation is swallowed, so the view still closes below
                    // just as it does after success.
                    try
                    {
                        progressService.ExecuteWithProgress(WebControlResources.ProgressTitle_NewTagCollection, WebControlResources.ProgressDescription_CreatingTagCollection,
                            delegate
                            {
                                table.Transactions.ExecuteTransaction(() =>
                                {
                                    // The column is created with the name as sent, not with the
                                    // normalized form that was validated.
                                    var column = table.Columns.AddTagsColumn(arguments.CollectionName, arguments.Tags);

                                    // An empty or null description leaves the new column's
                                    // Description property unset.
                                    if (!string.IsNullOrEmpty(arguments.Description))
                                    {
                                        column.Properties.Description = arguments.Description;
                                    }
                                });
                            });
                    }
                    catch (CanceledException)
                    {
                    }                    
                }

                // The view is closed even when validation failed; the notification posted by the
                // check is the only feedback the user gets.
                removeFromParentAndDispose(this);
            }

            if ("EditTagCollection".Equals(method, StringComparison.Ordinal))
            {
                IModifyCallEditTagCollection arguments = IModifyCallEditTagCollection.FromJson(args);
                string tableName = Robustness.ValidateNotNullOrEmpty(arguments.TableName);
                Elteno.Dxp.Data.DataTable table = dataManager.Tables[tableName];

                // An empty name returns without closing the view and without calling the base
                // implementation.
                if (string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }

                // Passing the old name lets a collection keep its own name. If the old and new
                // names are the same ordinal string, the existence check is skipped.
                if (IsValidTagCollectionNameAndNotification(table, arguments.CollectionName, arguments.OldCollectionName))
                {
                    List<string[]> tagCollectionChanges = new List<string[]>();
                    foreach (var change in arguments.Changes)
                    {
                        // Each change is flattened to {status text, old value, new value}.
                        // SetTagCollection reads index 0 as the status and acts only on "Renamed".
                        tagCollectionChanges.Add(new string[] { change.Status.ToString(), change.OldValue, change.NewValue });
                    }
                    SetTagCollection(tableName, arguments.OldCollectionName, arguments.CollectionName, arguments.Description, arguments.Tags, tagCollectionChanges);
                }

                removeFromParentAndDispose(this);
            }

            if ("Cancel".Equals(method, StringComparison.Ordinal))
            {
                removeFromParentAndDispose(this);
                return;
            }

            base.InvokeModifyImpl(method, args);
        }
        
        protected override IReadResult InvokeReadImpl(string method, string args, TagPanel snapshotNode, WebView<TagPanel>.ReadContext readContext)
        {
            Document document = snapshotNode.Context.GetAncestor<Document>();
            if ("ValidateCollectionName".Equals(method, StringComparison.Ordinal))
            {
                var returnValue = new JsonBundle();
                var arg = ValidateCollectionNameArgs.FromJson(args);

                var validColumnNameList = new List<string>(document.Data.Tables[arg.TableName].Columns.Names);
                
                // The raw name is checked, then its normalized form. Every failure here reports
                // "tooLong", including empty names and reserved prefixes.
                if (!TagCollectionDialogWebView.IsValidTagCollectionName(arg.CollectionName))
                {
                    returnValue.Add("isValid", false);
                    returnValue.Add("message", "tooLong");
                    return returnValue.AsReadResult();
                }

                string normalizedCollectionName = NameString.AsNormalizedNameString(arg.CollectionName);
                if (!TagCollectionDialogWebView.IsValidTagCollectionName(normalizedCollectionName))
                {
                    returnValue.Add("isValid", false);
                    returnValue.Add("message", "tooLong");
                    return returnValue.AsReadResult();
                }

                // There is no old-name exemption here, so an edited collection's current name
                // reports "fieldExists".
                if (TagCollectionExists(normalizedCollectionName, validColumnNameList))
                {
                    returnValue.Add("isValid", false);
                    returnValue.Add("message", "fieldExists");
                    return returnValue.AsReadResult();
                }

                returnValue.Add("isValid", true);
                returnValue.Add("message", "noError");
                return returnValue.AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// This returns false after posting exactly one error notification, or true with no side
        /// effects. The duplicate check compares the raw new and old names, but looks up the
        /// normalized new name.
        /// </summary>
        internal bool IsValidTagCollectionNameAndNotification(DataTable table, string collectionName, string oldCollectionName)
        {
            string newName = NameString.AsNormalizedNameString(collectionName);

            if (!TagCollectionDialogWebView.IsValidTagCollectionName(newName))
            {
                this.GetService<NotificationService>().AddErrorNotification(WebControlResources.TagCollection_TitleTagCollectionNameTooLong_Error, WebControlResources.TagCollection_TagCollectionNameTooLong_Error, null);
                return false;
            }

            List<string> validColumnNameList = new List<string>(table.Columns.Names);
            if (oldCollectionName != collectionName && TagCollectionDialogWebView.TagCollectionExists(newName, validColumnNameList))
            {
                this.GetService<NotificationService>().AddErrorNotification(WebControlResources.TagCollection_TitleSameTagCollectionName_Error, WebControlResources.TagCollection_SameTagCollectionName_Error, null);
                return false;
            }

            return true;
        }

        protected override void OnUpdateRequired(bool isStreaming)
        {
            //Do not update visualization
        }

        #endregion


        #region Internal implementation details

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, TagPanel snapshotNode)
        {
            // This dialog's script is appended before the base initialization script.
            scriptBuilder.Append("Elteno.Application.TagCollectionDialog.initialize('{0}', {1}); ".Printf(Id, settings.ToJson()));
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
        }

        /// <summary>
        /// Rename, description update, tag renames and tag-list replacement all run in one data
        /// transaction on the same column. The column is looked up by its old name before any
        /// rename.
        /// </summary>
        public void SetTagCollection(string tableName, string tagCollectionName, string newTagCollectionName, string description, IList<string> tags, IList<string[]> changes)
        {
            var dataManager = this.dataManager;
            dataManager.Transactions.ExecuteTransaction(() =>
                {
                    DataColumn tagCollectionColumn = dataManager.Tables[tableName].Columns[tagCollectionName];
                    TagsColumn tagsColumn = tagCollectionColumn.As<TagsColumn>();
                    bool hasProperty = tagCollectionColumn.Properties.HasPropertyValue("Description");

                    if (newTagCollectionName != tagCollectionName)
                    {
                        tagCollectionColumn.Name = newTagCollectionName;
                    }

                    // A Description that is already set is overwritten whenever it differs. An
                    // unset one is written only for a non-empty description, so an empty string
                    // never creates the property.
                    if (hasProperty && description != tagCollectionColumn.Properties.Description || !hasProperty && !string.IsNullOrEmpty(description))
                    {
                        tagCollectionColumn.Properties.Description = description;
                    }

                    // The set follows the column's values as renames are applied, so a rename
                    // whose source is already gone is skipped. For example, with changes (Renamed,
                    // A, B) then (Renamed, A, C), only A to B is applied.
                    HashSet<string> oldValues = new HashSet<string>();
                    oldValues.AddRange(tagsColumn.TagValues);

                    bool valuesChanged;
                    foreach (string[] change in changes)
                    {
                        if (!string.IsNullOrEmpty(change[0]) && change[0].Equals("Renamed", StringComparison.OrdinalIgnoreCase) && oldValues.Contains(change[1]))
                        {
                            tagsColumn.RenameTagValue(change[1], change[2]);
                            oldValues.Remove(change[1]);
                            oldValues.Add(change[2]);
                        }
                    }

                    // The comparison is ordinal and depends on order. For example, {"x","y"}
                    // against {"y","x"} counts as changed, and so does a different count.
                    // TagValues is reassigned only in that case.
                    valuesChanged = !(tagsColumn.TagValues.Count == tags.Count);
                    if (!valuesChanged)
                    {
                        for (int i = 0; i < tags.Count; i++)
                        {
                            if (!tagsColumn.TagValues[i].Equals(tags[i], StringComparison.Ordinal))
                            {
                                valuesChanged = true;
                                break;
                            }
                        }
                    }

                    if (valuesChanged)
                    {
                        tagsColumn.TagValues = tags;
                    }
                });
        }

        private readonly DataManager dataManager;

        private readonly Action<TagCollectionDialogWebView> removeFromParentAndDispose;
        private readonly ITagCollectionDialogSettings settings;
       
        #endregion

        #region valid tag collection name checks
        /// <summary>
        /// Checks run in this order: empty, the "Axis." or "Hierarchy." prefix ignoring case,
        /// length above NameString.MaxLength, then NameString.IsValidName. A null name would throw
        /// at the Length check.
        /// </summary>
        private static bool IsValidTagCollectionName(string tagCollectionName)
        {
            if (tagCollectionName.Length == 0)
            {
                return false;
            }

            if (tagCollectionName.StartsWith("Axis.", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (tagCollectionName.StartsWith("Hierarchy.", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            if (tagCollectionName.Length > NameString.MaxLength)
            {
                return false;
            }

            return NameString.IsValidName(tagCollectionName);
        }

        /// <summary>
        /// A name counts as taken when NameString.CreateUniqueName, given the column names, returns
        /// anything other than the name itself. The comparison ignores case using the current
        /// culture.
        /// </summary>
        private static bool TagCollectionExists(string tagCollectionName, List<string> columnName)
        {
            return string.Compare(NameString.CreateUniqueName(tagCollectionName, columnName),
                tagCollectionName, StringComparison.CurrentCultureIgnoreCase) != 0;
        }
        #endregion
    }
}
