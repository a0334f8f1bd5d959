/*
 * Builds descriptions of menu locations in the application's UI. Each static property returns a
 * new root entry for a menu, and each entry passes itself as the parent of its child entries. A
 * child's Path is therefore its parent's Path joined to its own name with " > ". Names come from
 * localized resources, and some children keep both a plain name and the raw resource text that may
 * contain access-key markers. Nothing is cached, so every property read builds fresh objects.
 */
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Utilities
{
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Interface Oriented.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1402:FileMayOnlyContainASingleClass", Justification = "Interface Oriented.")]
    internal static class UIPath
    {
        public static FileEntry File
        {
            get { return new FileEntry(); }
        }

        public static EditEntry Edit
        {
            get { return new EditEntry(); }
        }

        public static DataEntry Data
        {
            get { return new DataEntry(); }
        }

        public static VisualizationsEntry Visualizations
        {
            get { return new VisualizationsEntry(); }
        }

        public static ViewEntry View
        {
            get { return new ViewEntry(); }
        }

        public static ToolsEntry Tools
        {
            get { return new ToolsEntry(); }
        }

        /// <summary>
        /// This top-level form has no parent, so its Path is just its own name; reached through
        /// Visualizations it gets that menu's name as a prefix instead.
        /// </summary>
        public static VisualizationPropertiesEntry VisualizationProperties
        {
            get { return new VisualizationPropertiesEntry(null); }
        }

        public static PlotContextMenuEntry PlotContextMenu
        {
            get { return new PlotContextMenuEntry(); }
        }

        /// <summary>
        /// Holds a display name, a name that may carry access keys, and the full path from the menu
        /// root, all fixed at construction.
        /// </summary>
        internal abstract class Entry
        {
            private readonly string path;
            private readonly string name;
            private readonly string nameWithPossibleAccessKeys;

            protected Entry(string name, Entry parent)
                : this (name, name, parent)
            {
            }
            
            /// <summary>
            /// Path is built from name rather than nameWithPossibleAccessKeys. For ColumnProperties
            /// the path therefore gets the stripped text, while NameWithPossibleAccessKeys keeps
            /// the resource as written.
            /// </summary>
            protected Entry(string name, string nameWithPossibleAccessKeys, Entry parent)
            {
                this.name = name;
                this.nameWithPossibleAccessKeys = nameWithPossibleAccessKeys;
                // A null parent makes this a root; otherwise the path extends the parent's already
                // complete path. For example, UIPath.Data.DataTableProperties.Relations.Path is
                // the Data menu name, " > ", the data table properties name, " > ", then the
                // relations name.
                this.path = parent != null ? parent.ChildPath(name) : name;
            }

            public string Path { get { return path; } }

            public string Name
            {
                get { return name; }
            }

            public string NameWithPossibleAccessKeys
            {
                get { return nameWithPossibleAccessKeys; }
            }

            public string ChildPath(string childName)
            {
                // Only builds the string; it creates no entry.
                return path + " > " + childName;
            }
        }

        internal sealed class EditEntry : Entry
        {
            public EditEntry()
                : base(Resources.MainFormEditMenu, null)
            {
            }
            /// <summary>
            /// MarkedRows is a shared child type: under Edit and under PlotContextMenu it produces
            /// different paths because only the parent differs.
            /// </summary>
            public MarkedRowsEntry MarkedRows { get { return new MarkedRowsEntry(this); } }
        }

        internal sealed class FileEntry : Entry
        {
            public FileEntry()
                : base(Resources.MainFormFileMenu, null)
            {
            }
        }

        internal sealed class DataEntry : Entry
        {
            public DataEntry()
                : base(Resources.MainFormDataMenu, null)
            {
            }

            public LeafEntry AddContent { get { return new LeafEntry(Resources.MainFormAddContent, this); } }

            public LeafEntry AddCalculatedColumn { get { return new LeafEntry(Resources.MainFormCalculatedColumn, this); } }

            public LeafEntry AddBinnedColumn { get { return new LeafEntry(Resources.MainFormBinnedColumn, this); } }

            public LeafEntry AddHierarchy { get { return new LeafEntry(Resources.MainFormInsertHierarchy, this); } }

            public LeafEntry TransformData { get { return new LeafEntry(Resources.MainFormInsertTransformations, this); } }

            public DataTablePropertiesEntry DataTableProperties { get { return new DataTablePropertiesEntry(this); } }

            /// <summary>
            /// The displayed name drops the access-key marker via Localization.StripAccessKey,
            /// while the raw resource is kept for NameWithPossibleAccessKeys; Tags under View does
            /// the same.
            /// </summary>
            public LeafEntry ColumnProperties { get { return new LeafEntry(Localization.StripAccessKey(Resources.ColumnProperties), Resources.ColumnProperties, this); } }
        }

        internal sealed class VisualizationsEntry : Entry
        {
            public VisualizationsEntry()
                : base(Resources.MainFormVisualizationsMenu, null)
            {
            }

            public VisualizationPropertiesEntry VisualizationProperties { get { return new VisualizationPropertiesEntry(this); } }
        }

        internal sealed class PlotContextMenuEntry : Entry
        {
            public PlotContextMenuEntry()
                : base(Resources.PlotContextMenuAction, null)
            {
            }

            public MarkedRowsEntry MarkedRows { get { return new MarkedRowsEntry(this); } }
        }

        /// <summary>
        /// Takes its parent from the caller; the two menus shown both pass themselves.
        /// </summary>
        internal sealed class MarkedRowsEntry : Entry
        {
            public MarkedRowsEntry(Entry parent)
                : base(Resources.MarkedRows, parent)
            {
            }

            public LeafEntry FilterOut { get { return new LeafEntry(Resources.MarkedRowsFilterOut, this); } }
        }

        internal sealed class ViewEntry : Entry
        {
            public ViewEntry()
                : base(Resources.MainFormViewMenu, null)
            {
            }

            public LeafEntry Tags { get { return new LeafEntry(Localization.StripAccessKey(Resources.TagPanelMenuText), Resources.TagPanelMenuText, this); } }
        }

        internal sealed class ToolsEntry : Entry
        {
            public ToolsEntry()
                : base(Resources.MainFormToolsMenu, null)
            {
            }

            /// <summary>
            /// Declared as Entry, so callers see only the base members.
            /// </summary>
            public Entry Options { get { return new LeafEntry(Resources.MainFormOptions, this); } }
        }

        internal sealed class VisualizationPropertiesEntry : Entry
        {
            public VisualizationPropertiesEntry(Entry parent)
                : base(Resources.VisualizationProperties, parent)
            {
            }
        }

        internal sealed class DataTablePropertiesEntry : Entry
        {
            public DataTablePropertiesEntry(Entry parent)
                : base(Resources.MainFormDataTableProperties, parent)
            {
            }

            public LeafEntry Relations { get { return new LeafEntry(Resources.DataTablePropertiesRelations, this); } }
        }

        /// <summary>
        /// A terminal entry with no children of its own. The two-name constructor is for resource
        /// text whose access keys are stripped for Name.
        /// </summary>
        internal sealed class LeafEntry : Entry
        {
            public LeafEntry(string name, Entry parent)
                : base(name, parent)
            {
            }

            public LeafEntry(string name, string nameWithPossibleAccessKeys, Entry parent)
                : base(name, nameWithPossibleAccessKeys, parent)
            {
            }
        }
    }
}
