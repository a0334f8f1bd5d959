using System;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.ActionLinks
{
	/// <summary>
	/// A Link of Document.Operations that expose high level document actions.
	/// </summary>
	/// <remarks>Not for 3rd party use.</remarks>
	[Serializable]
	[PersistenceVersion(3, 0)]
	internal sealed class ActionLink : DocumentNode
	{
		/// <summary>
		/// Contains all the property names defined for this document node type, 
		/// only to be used by applications dealing with programmatic
		/// manipulation of nodes.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The name of the <see cref="IsBroken"/> property.
			/// </summary>
			public static readonly PropertyName IsBroken = CreatePropertyName("IsBroken");

			/// <summary>
			/// The name of the <see cref="Id"/> property.
			/// </summary>
			public static readonly PropertyName Id = CreatePropertyName("Id");

			/// <summary>
			/// This constructor primarily exists to prevent the C# compiler from generating a default public constructor.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// Contains private property names defined for this document node type
		/// that should not be part of the public API.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The name of the <see cref="Actions"/> property.
			/// </summary>
			public static readonly PropertyName Actions = CreatePropertyName("Actions");

			/// <summary>
			/// This constructor primarily exists to prevent the C# compiler from generating a default public constructor.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}
		}

		/// <summary>
		/// Runtime-only property that is recomputed from the actions, so it is never written out
		/// and is rebuilt after load.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> isBroken;

		/// <summary>
		/// Id is undoable, so changing it takes part in document undo.
		/// </summary>
		private readonly UndoableProperty<string> id;
		private readonly ActionCollection actions;

		#region Trigger and compute method declarations
		/// <summary>
		/// Called from both constructors because the runtime property is not persisted and must be
		/// set up again after deserialization.
		/// </summary>
		private void InitRuntimeNodes(out RuntimeProperty<bool> isBroken)
		{
			this.CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
		}

		private static Trigger IsBrokenTrigger_(DocumentNode node)
		{
			ActionLink actionLink = (ActionLink)node;
			// Recompute when items are added or removed, or when any action's IsBroken changes
			// anywhere in the subtree.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(actionLink.actions, ActionCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(actionLink.actions, typeof(DocumentOperation), DocumentOperation.PropertyNames.IsBroken));
		}

		private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;

		private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = delegate(DocumentNode node)
		{
			ActionLink actionLink = (ActionLink)node;
			// An empty link counts as broken, so a link with nothing to run is flagged the same
			// way as one holding a broken action.
			if (actionLink.actions.Count == 0) return true;
			foreach (DocumentOperation action in actionLink.actions)
				if (action.IsBroken) return true;
			return false;
		};
		#endregion

		/// <summary>
		/// Gets the Id value of this ActionLink. Must be unique in its lineage
		/// and must not contain '_'.
		/// </summary>
		public string Id
		{
			get
			{
				return this.id.Value;
			}
			internal set
			{
				this.id.Value = value;
			}
		}

		/// <summary>
		/// Gets a DocumentNodeList of Actions for this ActionLink.
		/// </summary>
		public ActionCollection Actions
		{
			get { return this.actions; }
		}

		/// <summary>
		/// Returns true if this ActionLink has no actions or contains a broken action.
		/// </summary>
		public bool IsBroken
		{
			get { return this.isBroken.Value; }
		}

		#region Instancing

		/// <summary>
		/// Initializes a new instance of the <see cref="ActionLink"/> class.
		/// </summary>
		internal ActionLink()
		{
			// New links get a GUID id. Copies made by Duplicate go through the document node
			// machinery and do not run this constructor.
			this.CreateProperty(PropertyNames.Id, out this.id, Guid.NewGuid().ToString());
			this.CreateReadOnlyProperty(PrivatePropertyNames.Actions, new ActionCollection(), out this.actions);
			// Must run after actions is assigned, because the trigger and compute read
			// actionLink.actions.
			this.InitRuntimeNodes(out this.isBroken);
		}

		/// <summary>
		/// Creates a linked duplicate of this ActionLink.
		/// </summary>
		/// <returns>The duplicated ActionLink.</returns>
		/// <exception cref="InvalidOperationException">This ActionLink is not attached.</exception>
		internal ActionLink Duplicate()
		{
			return this.DuplicateSubtree<ActionLink>();
		}
		#endregion

		/// <summary>
		/// Calls apply on all Actions in this ActionLink in the current context.
		/// </summary>
		public void Apply()
		{
			this.Apply(new ExecutionContext());
		}

		/// <summary>
		/// Calls apply on all Actions in the ActionLinks with passed executionContext.
		/// </summary>
		/// <param name="executionContext">The current ExecutionContext evalauting the DocumentOperations.</param>
		internal void Apply(ExecutionContext executionContext)
		{
			// Detached links have no Transactions context to run inside, so they are refused up
			// front.
			if (!this.IsAttached)
				throw new InvalidOperationException("Non-attached action links cannot be applied.");

			// All actions run in one transaction, so the whole link is applied as a single
			// undoable step. They run in collection order, so a later action sees the effects of
			// earlier ones.
			this.Transactions.ExecuteTransaction(delegate()
			{
				foreach (DocumentOperation action in this.Actions)
				{
					action.Execute(executionContext);
				}
			});
		}

		#region Actions

		/// <summary>
		/// Wraps this object instance into an object usable for copy and paste 
		/// of actionLink nodes.
		/// </summary>
		/// <returns>A copy of this ActionLink.</returns>
		/// <exception cref="InvalidOperationException">This ActionLink is not attached.</exception>
		internal DocumentNodeCopy<ActionLink> Copy()
		{
			return this.CopySubtree<ActionLink>();
		}

		#endregion

		#region DocumentNode

		/// <summary>
		/// Deserializes this <see cref="ActionLink"/> instance.
		/// </summary>
		/// <param name="info">A <see cref="SerializationInfo"/> object containing the serialization information.</param>
		/// <param name="context">A <see cref="StreamingContext"/> object containing the serialization context.</param>
		private ActionLink(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Id, out this.id);
			// The read order must mirror GetObjectData, with the id first and then the actions,
			// before the runtime nodes are rebuilt.
			this.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Actions, out this.actions);
			this.InitRuntimeNodes(out this.isBroken);
		}


		/// <summary>
		/// Sets <see cref="SerializationInfo"/> with information about this instance.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination <see cref="StreamingContext"/> for this serialization.</param>
		[SuppressMessage("Microsoft.Security", "CA2123:OverrideLinkDemandsShouldBeIdenticalToBase", Justification = "Calling base class implementation only")]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.id);
			// isBroken is deliberately not written; it is derived again on load.
			this.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Actions, this.actions);
		}
		#endregion
	}
}
