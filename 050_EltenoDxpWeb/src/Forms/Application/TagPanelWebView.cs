/*
 * Connects a tag panel's web client to the document's tags columns. Reads return JSON listing
 * tables, tag collections and tag row counts, or which context-menu actions to enable.
 * Modifications match a method name and then add, rename, remove, attach or mark tags through
 * TagsColumn. Handlers registered in the constructor push a script call to the client when tag
 * data, table or column structure, or the active marking changes. A nested dialog view's
 * initialization scripts are appended after the panel's own, and SetTagCollection applies a whole
 * collection edit inside one transaction.
 */
namespace Elteno.Dxp.Web.Forms.Application
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Application.WebView;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.Services;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using Elteno.Dxp.Json;

    [DoNotUseOutsideAssembly]
    internal sealed class TagPanelWebView : NestingWebView<TagPanel>
    {
        /// <summary>
        /// SelectUntaggedRows passes this as the tag name. GetAllTagsData likewise reports a null
        /// or empty tag key as the collection's "rows" count rather than as a tag.
        /// </summary>
        private const string UntaggedName = "";

        /// <summary>
        /// Captured once in the constructor. Modify calls resolve tables through it, while read
        /// calls resolve tables through the snapshot node's document.
        /// </summary>
        private readonly DataManager dataManager;

        public TagPanelWebView(TagPanel model)
            : base(model)
        {
            dataManager = model.Context.GetAncestor<Document>().Data;
            // Fires on changes to tag values or tags, table names, a table's column list, column
            // name or source, the table list, or IncludeInAxisControls. These are the inputs
            // GetAllTagsData reads, so the client is told to update.
            AddEventHandler(new ExternalEventHandler(RefreshTagManagerView),
                            Trigger.CreateCompositeTrigger(
                                Trigger.CreateSubTreeTrigger(
                                    dataManager.Tables,
                                    typeof(TagsColumnImpl), TagsColumnImpl.PropertyNames.TagValues, TagsColumnImpl.PropertyNames.Tags),
                                Trigger.CreateSubTreeTrigger(
                                    dataManager.Tables,
                                    typeof(DataTable), DataTable.PropertyNames.Name),
                                Trigger.CreateSubTreeTrigger(
                                    dataManager.Tables,
                                    typeof(DataColumnCollection), DataColumnCollection.PropertyNames.Items),
                                Trigger.CreateSubTreeTrigger(
                                    dataManager.Tables,
                                    typeof(DataColumn), DataColumn.PropertyNames.Name, DataColumn.PropertyNames.Source),
                                Trigger.CreatePropertyTrigger(dataManager.Tables, DataTableCollection.PropertyNames.Items),
                                Trigger.CreateSubTreeTrigger(
                                    dataManager.Tables,
                                    typeof(DataTable), DataTable.PropertyNames.IncludeInAxisControls)));

            // Fires both when the document switches its active marking reference and when the
            // selection of any marking changes.
            AddEventHandler(new ExternalEventHandler(ActiveMarkingChanged),
                            Trigger.CreateCompositeTrigger(
                                Trigger.CreatePropertyTrigger(
                                    dataManager.Context.GetService<Document>().PageManager.Document,
                                    Document.PropertyNames.ActiveMarkingSelectionReference),
                                Trigger.CreateSubTreeTrigger(dataManager.Markings, typeof(DataSelection),
                                                             DataSelection.PropertyNames.Selection)));
        }

        /// <summary>
        /// Method names are matched ordinally, so they are case-sensitive. Any name that is not
        /// handled here goes to the base implementation.
        /// </summary>
        protected override IReadResult InvokeReadImpl(string method, string args, TagPanel snapshotNode,
                                                      ReadContext readContext)
        {
            var document = snapshotNode.Context.GetAncestor<Document>();
            var activemarking = document.PageManager.ActiveMarking;
            if ("GetAllTagsData".Equals(method, StringComparison.Ordinal))
            {
                return GetAllTagsData(snapshotNode).AsReadResult();
            }
            if ("ShowsActiveMarkingOnTable".Equals(method, StringComparison.Ordinal))
            {
                // For this method args is the raw table name, not JSON. Looking the table up by
                // name first lets a missing table return false instead of reaching the indexer
                // below.
                var dataTable = document.Data.Tables.FirstOrDefault(t => t.Name.ToString() == args);
                if (activemarking == null || dataTable == null)
                {
                    return false.AsReadResult();
                }
                var table = document.Data.Tables[args];
                // Returns true when the active marking selects at least one row of this table.
                return (!activemarking.GetSelection2(table).IsEmpty()).AsReadResult();
            }
            if ("GetDescriptionCollection".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                var column = document.Data.Tables[arguments.TableName].Columns[arguments.CollectionName];
                // Returns null, not a read result, when no description was ever set on the column.
                if (!column.Properties.HasPropertyValue("Description"))
                {
                    return null;
                }
                return column.Properties.Description.AsReadResult();
            }
            if ("ShowTagsContextMenu".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                // The request falls back to the base handler unless the tag, collection and table
                // names are all present.
                if (string.IsNullOrEmpty(arguments.TagName) || string.IsNullOrEmpty(arguments.CollectionName) || string.IsNullOrEmpty(arguments.TableName))
                {
                    return base.InvokeReadImpl(method, args, snapshotNode, readContext);
                }
                DataTable table = document.Data.Tables[arguments.TableName];
                JsonBundle json = new JsonBundle();

                // The table was looked up by this same name, so in practice these enable flags
                // depend on whether an active marking exists.
                if (activemarking != null && table.Name.Equals(arguments.TableName, StringComparison.OrdinalIgnoreCase))
                {
                    var dataTable = document.Data.Tables[arguments.TableName];
                    var tagInSelection = IsTagInSelection(arguments.TableName, document);

                    var tagCount = 0;
                    // The count comes from the column's tag-to-rows map, and an absent tag counts
                    // as zero. For example, a tag on 3 rows gives a count of 3, which enables
                    // remove-from-all and mark-rows. Attach and remove depend only on whether the
                    // marking selects rows of this table.
                    if (((TagsColumnImpl)dataTable.Columns[arguments.CollectionName].Source).TagsShallowCopy.TryGetValue(arguments.TagName, out IndexSet indexSet))
                    {
                        tagCount = indexSet.Count;
                    }

                    json.Add("IsAttachTagEnable", tagInSelection);
                    json.Add("IsRemoveTagEnable", tagInSelection);
                    json.Add("IsRemoveTagFromAllEnable", tagCount > 0);
                    json.Add("IsMarkTagRowsEnable", tagCount > 0);
                }
                else
                {
                    json.Add("IsAttachTagEnable", false);
                    json.Add("IsRemoveTagEnable", false);
                    json.Add("IsRemoveTagFromAllEnable", false);
                    json.Add("IsMarkTagRowsEnable", false);
                }

                return json.AsReadResult();
            }
            return base.InvokeReadImpl(method, args, snapshotNode, readContext);
        }

        /// <summary>
        /// The name must be 1 to 150 characters long and pass NameString.IsValidName. A
        /// 151-character name is rejected before the validity check runs.
        /// </summary>
        private static bool IsValidTagName(string tagName)
        {
            if (tagName.Length == 0 || tagName.Length > 150)
            {
                return false;
            }
            return NameString.IsValidName(tagName);
        }

        /// <summary>
        /// Uses exact string equality through IndexOf. A null or empty name never counts as
        /// existing.
        /// </summary>
        private static bool TagExists(string tagName, IList<string> tags)
        {
            if (string.IsNullOrEmpty(tagName))
            {
                return false;
            }

            return tags.IndexOf(tagName) != -1;
        }

        /// <summary>
        /// Several branches, such as EditNewTag, RemoveTag and RemoveAllTags, do not return after
        /// acting, so they continue to base.InvokeModifyImpl. The branches that return skip the
        /// base call.
        /// </summary>
        protected override void InvokeModifyImpl(string method, string args)
        {
            var document = dataManager.Context.GetService<Document>();
            var activeMarking = document.PageManager.ActiveMarking;

            if ("AddNewTag".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.TagName) || string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }

                var table = dataManager.Tables[arguments.TableName];
                // The helper shows its own error notification, so a failure here just stops with
                // no data change.
                if (!IsValidTagNameAndNotification(table, arguments.TagName, arguments.CollectionName))
                {
                    return;
                }

                var progressService = dataManager.Context.GetService<ProgressService>();
                try
                {
                    // The tag is added under a progress dialog. Cancelling it raises
                    // CanceledException, which is swallowed, so a cancelled add ends quietly.
                    progressService.ExecuteWithProgress(WebControlResources.ProgressTitle_NewTag, WebControlResources.ProgressDescription_CreatingNewTag, () => dataManager.Tables[table.Name].Columns[arguments.CollectionName].As<TagsColumn>().AddTag(arguments.TagName));
                }
                catch (CanceledException)
                {
                }

                return;
            }

            if ("EditNewTag".Equals(method, StringComparison.Ordinal))
            {
                var arguments = IModifyCallEditNewTag.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.OldTagName) || string.IsNullOrEmpty(arguments.NewTagName) || string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }

                var table = dataManager.Tables[arguments.TableName];
                // Only the new name is validated; the old name goes to RenameTag exactly as the
                // client sent it.
                if (!IsValidTagNameAndNotification(table, arguments.NewTagName, arguments.CollectionName))
                {
                    return;
                }

                table.Columns[arguments.CollectionName].As<TagsColumn>().RenameTag(arguments.OldTagName, arguments.NewTagName);
            }

            if ("RemoveTag".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }

                var tagsColumn = dataManager.Tables[arguments.TableName].Columns[arguments.CollectionName].As<TagsColumn>();

                // The tag is removed from a copy of the tag values and the whole list is assigned
                // back. List.Remove drops only the first equal entry and does nothing when the
                // name is absent.
                var tags = new List<string>(tagsColumn.TagValues);
                tags.Remove(arguments.TagName);
                tagsColumn.TagValues = tags;
            }

            if ("AttachTagToMarkedRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || activeMarking == null)
                {
                    return;
                }

                var table = dataManager.Tables[arguments.TableName];
                var mask = activeMarking;
                // Passing isTag as true makes the helper check for a conflict first, and it may
                // open the client's attach dialog instead of attaching.
                AttachTagsToMarked(table, mask, arguments.CollectionName, arguments.TagName, true);
                return;
            }

            if ("AttachAndOverrideTagsToMarkedRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = AttachAndOverrideTagsToMarkedRowsArgs.FromJson(args);
                var mask = activeMarking;
                if (string.IsNullOrEmpty(arguments.TableName) || mask == null)
                {
                    return;
                }
                // Attaches directly with the client's overwrite flag and skips the conflict check
                // that AttachTagsToMarked performs.
                dataManager.Tables[arguments.TableName].Columns[arguments.CollectionName].As<TagsColumn>().AttachTagToRows(arguments.TagName, mask, arguments.OverwriteExistingTags);
                return;
            }

            if ("RemoveAllTags".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }

                var table = dataManager.Tables[arguments.TableName];
                // Uses all rows of the data manager with overwrite set, so string.Empty is
                // attached to every row of the collection.
                var mask = dataManager.AllRows;
                table.Columns[arguments.CollectionName].As<TagsColumn>().AttachTagToRows(string.Empty, mask, true);
            }

            if ("RemoveTagFromMarkedRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName) || activeMarking == null)
                {
                    return;
                }

                var mask = activeMarking;
                // The null check above also meets the non-null requirement that RemoveRowsFromTag
                // validates.
                RemoveRowsFromTag(arguments.TableName, arguments.CollectionName, arguments.TagName, mask);
            }

            if ("RemoveTagFromAllRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName) || string.IsNullOrEmpty(arguments.TagName))
                {
                    return;
                }

                RemoveRowsFromTag(arguments.TableName, arguments.CollectionName, arguments.TagName, document.Data.AllRows);
            }

            if ("MarkRowsWithoutTags".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (activeMarking == null || string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }
                var table = dataManager.Tables[arguments.TableName];
                // A missing TagName is sent as string.Empty, the same value SelectUntaggedRows
                // uses.
                MarkRows(arguments.CollectionName, arguments.TagName ?? string.Empty, table, activeMarking);

                return;
            }

            if ("RemoveCollection".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName))
                {
                    return;
                }

                // An unknown table or column is silently ignored here, while most other branches
                // index directly.
                if (!dataManager.Tables.TryGetValue(arguments.TableName, out DataTable table) || !table.Columns.Contains(arguments.CollectionName))
                {
                    return;
                }

                table.Columns.Remove(arguments.CollectionName);
                return;
            }

            if ("MarkRowsInVisualization".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName))
                {
                    return;
                }
                // The active marking is passed as it is, without the null check other branches
                // perform.
                dataManager.Tables[arguments.TableName].Columns[arguments.CollectionName].As<TagsColumn>().MarkRowsForTag(arguments.TagName, activeMarking);
            }

            if ("SelectTagsRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName) || string.IsNullOrEmpty(arguments.TagName))
                {
                    return;
                }
                var table = dataManager.Tables[arguments.TableName];
                MarkRows(arguments.CollectionName, arguments.TagName, table, activeMarking);

                return;
            }

            if ("SelectUntaggedRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName) || string.IsNullOrEmpty(arguments.CollectionName))
                {
                    return;
                }

                var table = dataManager.Tables[arguments.TableName];
                MarkRows(arguments.CollectionName, UntaggedName, table, activeMarking);
                return;
            }

            if ("RemoveTagsFromMarkedRows".Equals(method, StringComparison.Ordinal))
            {
                var arguments = TagPanelRequestArgs.FromJson(args);
                if (string.IsNullOrEmpty(arguments.TableName))
                {
                    return;
                }
                var table = dataManager.Tables[arguments.TableName];
                var mask = activeMarking;
                // With isTag false, the conflict check is skipped and string.Empty is attached to
                // the marked rows with overwrite set. A null marking makes the helper return
                // without changes.
                AttachTagsToMarked(table, mask, arguments.CollectionName, string.Empty, false);
                return;
            }

            if ("ShowTagCollectionDialog".Equals(method, StringComparison.Ordinal))
            {
                var settings = ITagCollectionDialogSettings.FromJson(args);
                // The close callback detaches the dialog from this view and disposes it. Adding
                // the child first makes it a descendant, so later initialization scripts include
                // it.
                var dialog = new TagCollectionDialogWebView(Model, view => { RemoveChild(view); view.Dispose(); }, settings);
                AddChild(dialog);
                // Sends the dialog's own scripts right away, so it appears without the whole panel
                // being re-initialized.
                Update(dialog.GetInitializationScripts());
            }

            base.InvokeModifyImpl(method, args);
        }

        protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, TagPanel snapshotNode)
        {
            base.GetInitializationScriptCore(scriptBuilder, snapshotNode);
            // Descendant scripts follow the panel's own, so an open dialog is recreated whenever
            // the panel re-initializes.
            ForEachDescendant(view => scriptBuilder.Append(view.GetInitializationScripts()));
        }

        /// <summary>
        /// Checks the normalized name first for length and validity, then for a duplicate in the
        /// collection. It shows one error notification and returns false on the first failure, and
        /// returns true only when both checks pass.
        /// </summary>
        internal bool IsValidTagNameAndNotification(DataTable table, string tagName, string collectionName)
        {
            var normlizedString = NameString.AsNormalizedNameString(tagName);
            if (!IsValidTagName(normlizedString))
            {
                this.GetService<NotificationService>().AddErrorNotification(WebControlResources.TagCollection_TitleTagNameTooLong_Error, WebControlResources.TagCollection_TagNameTooLong_Error, null);
                return false;
            }
            var tagsColumn = table.Columns[collectionName].As<TagsColumn>();
            if (TagExists(normlizedString, tagsColumn.TagValues))
            {
                this.GetService<NotificationService>().AddErrorNotification(WebControlResources.TagCollection_TitleSameTagName_Error, WebControlResources.TagCollection_SameTagName_Error, null);
                return false;
            }

            return true;
        }

        protected override void OnResize()
        {
            base.OnResize();
            Update("Elteno.Application.TagPanel.resize();");
        }

        /// <summary>
        /// Does nothing; refreshes reach the client through the handlers registered in the
        /// constructor.
        /// </summary>
        protected override void OnUpdateRequired(bool isStreaming)
        {
        }

        /// <summary>
        /// Does nothing when mask is null. With isTag true it attaches only when there is no
        /// conflict; otherwise it attaches directly. Either way it attaches with overwrite set.
        /// </summary>
        internal void AttachTagsToMarked(DataTable table, DataSelection mask, string tagCollectionName, string tagName, bool isTag)
        {
            if (mask == null)
            {
                return;
            }

            if (isTag)
            {
                TagsColumn tagsColumn = table.Columns[tagCollectionName].As<TagsColumn>();

                // When IntersectsExistingTags reports a conflict for the marked rows, the client
                // is asked to show its attach dialog and the data is left unchanged.
                if (tagsColumn.IntersectsExistingTags(tagName, mask))
                {
                    Update("Elteno.Application.TagPanel.InitializeAttachTagDialog(true);");
                    return;
                }

                tagsColumn.AttachTagToRows(tagName, mask, true);
            }
            else
            {
                table.Columns[tagCollectionName].As<TagsColumn>().AttachTagToRows(tagName, mask, true);
            }
        }

        /// <summary>
        /// Builds one bundle per table that has IncludeInAxisControls set. OrderBy on a bool puts
        /// tables where IsExternal is false first and keeps their relative order. Each table bundle
        /// holds its tag collections, and each collection holds its tags with their row counts.
        /// </summary>
        private static IEnumerable<JsonBundle> GetAllTagsData(TagPanel snapshotNode)
        {
            var tableList = new List<JsonBundle>();

            var document = snapshotNode.Context.GetAncestor<Document>();
            foreach (var table in document.Data.Tables.Where(t => t.IncludeInAxisControls).OrderBy(t => t.IsExternal))
            {
                var tableBundle = new JsonBundle { { "name", table.Name }, { "isExternal", table.IsExternal }, { "id", table.Id } };
                var tagCollectionsList = new List<JsonBundle>();

                foreach (var column in GetTagsColumns(table))
                {
                    var tableJson = new JsonBundle { { "name", table.Name }, { "id", table.Id } };
                    var tagCollectionJson = new JsonBundle { { "name", column.Name }, { "table", tableJson }, { "id", column.Id } };
                    var tags = column.As<TagsColumn>();
                    var tagsList = new List<JsonBundle>();
                    // This one map supplies the row count for every tag key in the loop below.
                    Dictionary<string, IndexSet> tagsShallowCopy = ((TagsColumnImpl)column.Source).TagsShallowCopy;

                    // Goes through TagValues in order. For example, with TagValues ["", "A"],
                    // where A is on 2 rows and the empty key on 5, the result is rows: 5 and tags:
                    // [{name: "A", count: 2}].
                    for (int i = 0; i < tags.TagValues.Count; i++)
                    {
                        string key = tags.TagValues[i];
                        int tagCountRow = 0;
                        IndexSet value;
                        if (tagsShallowCopy.TryGetValue(key, out value))
                        {
                            tagCountRow = value.Count;
                        }
                        if (string.IsNullOrEmpty(key))
                        {
                            tagCollectionJson.Add("rows", tagCountRow);
                        }
                        else
                        {
                            // Each tag gets its own small copy of the collection reference,
                            // without "rows" or "tags", so the tag JSON does not nest the full
                            // collection.
                            var json = new JsonBundle { { "name", column.Name }, { "table", tableJson }, { "id", column.Id } };
                            var tagJson = new JsonBundle { { "name", key }, { "tagCollection", json }, { "count", tagCountRow } };
                            tagsList.Add(tagJson);
                        }
                    }
                    tagCollectionJson.Add("tags", tagsList);
                    tagCollectionsList.Add(tagCollectionJson);
                }
                tableBundle.Add("tagCollections", tagCollectionsList);
                tableList.Add(tableBundle);
            }
            return tableList;
        }

        /// <summary>
        /// Yields lazily, in column order, only the columns whose ColumnType is Tags.
        /// </summary>
        private static IEnumerable<DataColumn> GetTagsColumns(DataTable dataTable)
        {
            foreach (DataColumn dataColumn in dataTable.Columns)
            {
                if (dataColumn.Properties.ColumnType == DataColumnType.Tags)
                {
                    yield return dataColumn;
                }
            }
        }

        private void ActiveMarkingChanged()
        {
            Update("Elteno.Application.TagPanel.activeMarkingChanged();");
        }

        private void RefreshTagManagerView()
        {
            Update("Elteno.Application.TagPanel.update();");
        }

        /// <summary>
        /// In one transaction it renames the column, updates the description, applies the listed
        /// tag renames, and then replaces the tag list if it still differs from tags.
        /// </summary>
        public void SetTagCollection(string tableName, string tagCollectionName, string newTagCollectionName, string description, IList<string> tags, IList<string[]> changes)
        {
            dataManager.Transactions.ExecuteTransaction(() =>
            {
                DataColumn dataColumn = dataManager.Tables[tableName].Columns[tagCollectionName];
                TagsColumn tc = dataColumn.As<TagsColumn>();
                bool hasDescription = dataColumn.Properties.HasPropertyValue("Description");
                if (newTagCollectionName != tagCollectionName)
                {
                    dataColumn.Name = newTagCollectionName;
                }
                // Because && binds tighter than ||, this sets the description when an existing one
                // differs, or when none existed and a non-empty one is given.
                if (hasDescription && (description != dataColumn.Properties.Description) || (!hasDescription && !string.IsNullOrEmpty(description)))
                {
                    dataColumn.Properties.Description = description;
                }

                // Each change is an array of [kind, oldName, newName]. The set holds the names
                // that are current after earlier renames, so chained renames apply in order. For
                // example, [Renamed, A, B] then [Renamed, B, C] ends with C, and a rename from a
                // name not in the set is skipped.
                var tagValuesBeforeRename = new HashSet<string>();
                tagValuesBeforeRename.AddRange(tc.TagValues);

                foreach (var change in changes)
                {
                    if (!string.IsNullOrEmpty(change[0]) && change[0].Equals("Renamed", StringComparison.OrdinalIgnoreCase) && tagValuesBeforeRename.Contains(change[1]))
                    {
                        tc.RenameTagValue(change[1], change[2]);
                        tagValuesBeforeRename.Remove(change[1]);
                        tagValuesBeforeRename.Add(change[2]);
                    }
                }

                // The comparison runs after the renames and is by position. Differing counts or
                // any ordinal mismatch, such as ["A","B"] against ["B","A"], replaces the whole
                // list.
                bool isAnyValueChanged = tc.TagValues.Count != tags.Count;
                if (!isAnyValueChanged)
                {
                    for (int i = 0; i < tags.Count; i++)
                    {
                        if (!tc.TagValues[i].Equals(tags[i], StringComparison.Ordinal))
                        {
                            isAnyValueChanged = true;
                            break;
                        }
                    }
                }
                if (isAnyValueChanged)
                {
                    tc.TagValues = tags;
                }
            });
        }

        /// <summary>
        /// Returns true only when an active marking exists and selects at least one row of the
        /// named table.
        /// </summary>
        private static bool IsTagInSelection(string tableName, Document document)
        {
            var markingSelection = document.PageManager.ActiveMarking;
            if (markingSelection == null)
            {
                return false;
            }
            return !markingSelection.GetSelection2(document.Data.Tables[tableName]).IsEmpty();
        }

        private void RemoveRowsFromTag(string tableName, string tagCollectionName, string tagName, DataSelection mask)
        {
            // Throws when mask is null before the tags column is touched.
            Robustness.ValidateArgumentNotNull("mask", mask);
            dataManager.Tables[tableName].Columns[tagCollectionName].As<TagsColumn>().RemoveRowsFromTag(tagName, mask);
        }

        private static void MarkRows(string tagCollectionName, string tagName, DataTable table, DataMarkingSelection activeMarking)
        {
            DataMarkingSelection currentMarking = activeMarking;
            table.Columns[tagCollectionName].As<TagsColumn>().MarkRowsForTag(tagName, currentMarking);
        }
    }
}
