/*
 * Defines the abstract base for nodes in the prepared export report tree, and gives every node a
 * computed, unserialized Issues list. One static declarer and one static computer delegate serve
 * all instances. Each casts the node it receives and calls the subclass's GetIssuesChangedTrigger
 * or ComputeIssues, so each node type decides what its issues are and when they are recomputed.
 * Both the fresh and the deserializing constructor register the runtime property. Subclasses also
 * implement tree lookup, flattening, icons and producing sheet results from a repeater cache.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// Base class for nodes in the prepared export report node tree.
	/// </summary>
	[Serializable]
	[Framework.Persistence.PersistenceVersion(33, 0)]
	[Framework.Persistence.PersistenceCompatibilityTypeAdded(33, 0)]
	internal abstract class PreparedExportReportBaseNode : DocumentNode
	{
		/// <summary>
		/// PropertyNames inner class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// List of issues.
			/// </summary>
			internal static readonly PropertyName Issues = CreatePropertyName("Issue");
		}

		/// <summary>
		/// Static so that a single delegate instance is shared by every node; the per-node
		/// behaviour comes from the virtual call made after the cast.
		/// </summary>
		private static readonly StatelessDependencyDeclarer IssuesChangedTriggerDeclarer = IssuesChangedTrigger;
		private static readonly StatelessPropertyComputer<ImmutableList<PreparedExportReport.Issue>> IssuesComputer = ComputeIssues;

		/// <summary>
		/// The value is recomputed rather than persisted, so both constructors must recreate it
		/// through InitRuntimeProperties or Issues would fail after deserialization.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<ImmutableList<PreparedExportReport.Issue>> issues;

		internal virtual string Title
		{
			// Null by default; the page node overrides this with its stored page title.
			get { return null; }
		}

		internal ImmutableList<PreparedExportReport.Issue> Issues
		{
			get { return issues.Value; }
		}

		internal virtual bool HasEditableProperties
		{
			get { return false; }
		}

		protected PreparedExportReportBaseNode(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			InitRuntimeProperties(out issues);
		}

		protected PreparedExportReportBaseNode()
		{
			InitRuntimeProperties(out issues);
		}

		private static Trigger IssuesChangedTrigger(DocumentNode node)
		{
			// Throws InvalidCastException if handed a node that is not a
			// PreparedExportReportBaseNode.
			return ((PreparedExportReportBaseNode)node).GetIssuesChangedTrigger();
		}

		protected abstract Trigger GetIssuesChangedTrigger();

		private static ImmutableList<PreparedExportReport.Issue> ComputeIssues(DocumentNode node)
		{
			return ((PreparedExportReportBaseNode)node).ComputeIssues();
		}

		protected abstract ImmutableList<PreparedExportReport.Issue> ComputeIssues();

		/// <summary>
		/// Takes the readonly field as an out parameter, which C# allows only when called from a
		/// constructor, so both constructors can share this registration.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<ImmutableList<PreparedExportReport.Issue>> issues)
		{
			CreateRuntimeProperty(PropertyNames.Issues, out issues, IssuesChangedTriggerDeclarer, IssuesComputer);
		}

		internal abstract PreparedExportReportBaseNode ExtractPreparedExportReportTreeNode(Guid preparedExportReportTreeNodeId, bool removeNode);

		internal abstract PreparedExportReportBaseNode GetReportTreeNode(Guid reportTreeNodeId);

		internal virtual void AutoConfigure()
		{
		}

		/// <summary>
		/// Returns true if this node requires a live node to function properly.
		/// </summary>
		internal abstract bool ExportRequiresLiveNode { get; }

		/// <summary>
		/// The page node override refreshes any heat map dendrograms that report NeedsRefresh.
		/// </summary>
		internal abstract void UpdateContentAfterRepeaterHasExecuted();

		/// <param name="flatList"><see cref="PreparedExportReportBaseNode"/> nodes are added to this flat list. </param>
		internal abstract void GetFlatList(List<PreparedExportReportBaseNode> flatList);

		internal abstract string GetNodeIcon();

		/// <summary>
		/// The page node yields nothing when its page reference is null, and otherwise one result
		/// built from the cache's snapshot and a clone of its context stack.
		/// </summary>
		internal abstract IEnumerable<PreparedExportReportSheetResult> GetPreparedExportReportSheetResults(PreparedExportReportRepeaterResultCache cache);
	}
}
