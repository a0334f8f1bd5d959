using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    /// <summary>
    /// Internal use only.
    /// </summary>
    [PersistenceVersion(33, 0)]
    [Serializable]
    [PersistenceCompatibilityTypeAdded(33, 0)]
    internal abstract class PreparedExportReportSectionRepeaterBase : DocumentNode
    {
        /// <summary>
        /// Represents property names of the node class as well as const literals with these names.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Not creatable.
            /// </summary>
            protected PropertyNames()
            {
                // Force as utility class.
            }

            /// <summary>Property name of <see cref="RepeaterUpdated"/></summary>
            internal static readonly PropertyName RepeaterUpdated = CreatePropertyName(nameof(RepeaterUpdated));

            internal static readonly PropertyName Issues = CreatePropertyName(nameof(Issues));
        }






        /// <summary>
        /// The description of the repeater, to be show in UI.
        /// </summary>
        internal abstract string Description { get; }


        /// <summary>
        /// The delegates are held in static fields so every instance shares one declarer and one
        /// computer.
        /// </summary>
        private static readonly StatelessDependencyDeclarer IssuesChangedTriggerDeclarer = IssuesChangedTrigger;

        private static readonly StatelessPropertyComputer<ImmutableList<PreparedExportReport.Issue>> IssuesComputer = ComputeIssues;

        private readonly RuntimeProperty<ImmutableList<PreparedExportReport.Issue>> issues;

        /// <summary>
        /// Creates a new repeater.
        /// </summary>
        internal PreparedExportReportSectionRepeaterBase()
        {
            // Both constructors must register the relay and runtime property, because
            // deserialization does not run the other constructor.
            CreateEventRelay(PropertyNames.RepeaterUpdated, GetRepeaterUpdatedTrigger);
            InitRuntimeProperties(out issues);
        }

        /// <summary>
        /// Called when deserializing the object, stored information in the document file.
        /// </summary>
        internal PreparedExportReportSectionRepeaterBase(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            CreateEventRelay(PropertyNames.RepeaterUpdated, GetRepeaterUpdatedTrigger);
            InitRuntimeProperties(out issues);
        }

        internal ImmutableList<PreparedExportReport.Issue> Issues => issues.Value;

        /// <summary>
        /// The filtering scheme that should be used for the repeater, or null if cross table filtering scheme
        /// should be used.
        /// </summary>
        internal abstract FilteringScheme FilteringScheme { get; set; }

        /// <summary>
        /// Whether sections without any data in the filter will be skipped.
        /// </summary>
        internal abstract bool SkipSectionsWithEmptyData { get; }

        /// <summary>
        /// Init the issues runtime property of this instance.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<PreparedExportReport.Issue>> issues)
        {
            CreateRuntimeProperty(PropertyNames.Issues, out issues, IssuesChangedTriggerDeclarer, IssuesComputer);
        }




        /// <summary>
        /// Calculates all issues with this node.
        /// </summary>
        protected abstract ImmutableList<PreparedExportReport.Issue> ComputeIssues();



        /// <summary>
        /// This adapts the instance ComputeIssues to the static computer signature; the node is
        /// always an instance of this type.
        /// </summary>
        private static new ImmutableList<PreparedExportReport.Issue> ComputeIssues(DocumentNode node)
        {
            return ((PreparedExportReportSectionRepeaterBase)node).ComputeIssues();
        }

        private static Trigger IssuesChangedTrigger(DocumentNode node)
        {
            var n = (PreparedExportReportSectionRepeaterBase) node;
            // Issues are recomputed whenever the repeater's update trigger fires.
            return n.GetRepeaterUpdatedTrigger(n);
        }

        protected abstract Trigger GetRepeaterUpdatedTrigger(DocumentNode documentNode);



        internal abstract void AutoConfigure();

        /// <summary>
        /// Gets the icon associated with the report repeater.
        /// </summary>
        internal abstract string GetNodeIcon();

        /// <summary>
        /// Gets preserved actions that start any repeaters and generates exportSheetContext. To preserve order, if this
        /// is an union of repeaters.
        /// </summary>
        internal abstract Func<ExportSheetContext>[] GetRepeaterFuncs();
    }
}
