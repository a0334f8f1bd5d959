using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// This attribute provides information to the persistence mechanism about the version
	/// of the class which has been persisted. This should be increased by one every time
	/// the class has changed and needs a new serialization method and constructor.
	/// </summary>
	[PersistenceVersion(3, 0)]
	partial class ReferenceLineCollection
	{
		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
		{
			base.DeclareInternalEventHandlers(eventManager);

			// The keeper is registered only when a fitting model host is reachable, since the
			// trigger and the synchronization both read the host's collection.
			if (Implementation != null)
			{
				eventManager.AddInvariantKeeper(SynchronizeCollection, PrivatePropertyNames.InvariantKeeper, GetImplementationItemsTrigger());
			}
		}

		/// <summary>
		/// The event or event sequence that should trigger the invariant check.
		/// </summary>
		/// <returns>An event trigger.</returns>
		private Trigger GetImplementationItemsTrigger()
		{
			// Without a host there is nothing to watch, so a trigger that never fires is returned
			// instead of null.
			return null != Implementation ? Trigger.CreatePropertyTrigger(Implementation, DocumentNodeListBase<FittingModel>.PropertyNames.Items) : Trigger.NeverTrigger;
		}
	}

	/// <summary>
	/// The <see cref="ReferenceLineCollection"/> class is a collection of <see cref="ReferenceLine"/> objects.
	/// </summary>
	#pragma warning disable 618
	[Obsolete("Use FittingModels instead.")]
	[ApiVersion("2.0")]
	[Serializable]
	public sealed partial class ReferenceLineCollection : DocumentNodeListBase<ReferenceLine>
	{
		/// <summary>
		/// INTERNAL: Default constructor.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ReferenceLineCollection()
		#pragma warning restore 618
		{
		}

		private ReferenceLineCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Adds a new reference line with a specified fitting model expression and axis.
		/// </summary>
		/// <param name="axis">The axis for which the fitting is done. This can be any scale axis in the plot or an axis used within a trellis. The given axis must belong to the same visualization as the reference line is being added to.</param>
		/// <param name="expression">The fitting model expression, e.g. "[Sales] * 8 + 5". Do not include input variables in the fitting model expression. Available input variables can be found in by inspecting <see cref="ReferenceLine.Inputs"/>.</param>
		/// <returns>The new reference line.</returns>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		[ApiVersion("2.0")]
		#pragma warning restore 618
		public ReferenceLine AddNew(ScaleAxis axis, string expression)
		{
			Robustness.ValidateArgumentNotNull(nameof(axis), axis);
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(expression), expression);

			// Reference lines and their axis must share one visualization; the check compares the
			// nearest visualization ancestors of both.
			var axisVisualization = axis.Context.GetAncestor<Visualization>();

			if (!Context.GetAncestor<Visualization>().Equals(axisVisualization))
			{
				throw new ArgumentException("The given axis must belong the plot the reference line is being added to.");
			}

			// Creating the model and setting its expression and width in one transaction makes
			// them a single undoable change.
			Transactions.ExecuteTransaction(() =>
			{
				var referenceLine = AddNew(axis);
				referenceLine.Expression = expression;
				referenceLine.Line.Width = 1;
			});

			// The new model lives in the fitting model collection, so this list must be rebuilt
			// before the new wrapper can be read back.
			EnsureSynchronized();

			// The added line is taken as the last item, since synchronization keeps the order of
			// the fitting models and the new model is assumed to be appended.
			return this[Count - 1];
		}

		/// <summary>
		/// Moves a reference line at position <paramref name="oldIndex"/> to a new position <paramref name="newIndex"/>.
		/// </summary>
		/// <param name="oldIndex">The index of the reference line to move.</param>
		/// <param name="newIndex">The destination index for the reference line.</param>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		[ApiVersion("2.0")]
		#pragma warning restore 618
		public void Move(int oldIndex, int newIndex)
		{
			Robustness.ValidateArgumentIndex(nameof(oldIndex), Count, oldIndex);
			Robustness.ValidateArgumentIndex(nameof(newIndex), Count, newIndex);

			Transactions.ExecuteTransaction(() =>
			{
				var oldReferenceLine = this[oldIndex];
				var newReferenceLine = this[newIndex];

				// List indices differ from model indices because the model collection also holds
				// other kinds of fitting model; the move is translated into model positions.
				var oldModelIndex = Implementation.IndexOf(oldReferenceLine.Implementation);
				var newModelIndex = Implementation.IndexOf(newReferenceLine.Implementation);

				Implementation.Move(oldModelIndex, newModelIndex);
			});

			EnsureSynchronized();
		}

		/// <summary>
		/// Removes the first occurrence of the specified reference line from the
		/// collection.
		/// </summary>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		[ApiVersion("2.0")]
		#pragma warning restore 618
		public bool Remove(ReferenceLine item)
		{
			// A detached line has no place in the model collection, so it is reported as not
			// removed rather than passed on.
			if (item == null || !item.IsAttached)
			{
				return false;
			}

			var result = Implementation.Remove(item.Implementation);
			EnsureSynchronized();
			return result;
		}

		/// <summary>
		/// Removes the element at the specific index in the collection.
		/// </summary>
		/// <param name="index">The zero-based index of element to remove.</param>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		[ApiVersion("2.0")]
		#pragma warning restore 618
		public void RemoveAt(int index)
		{
			// An index out of range throws here through the indexer before anything is removed.
			var oldReferenceLine = this[index];
			Implementation.Remove(oldReferenceLine.Implementation);
			EnsureSynchronized();
		}

		/// <summary>
		/// Clears the collection.
		/// </summary>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		[ApiVersion("2.0")]
		#pragma warning restore 618
		public void Clear()
		{
			// Only reference-line models are removed; other fitting models sharing the collection
			// stay.
			Implementation.InternalRemoveAll(model => model is ReferenceLineFittingModel);
			EnsureSynchronized();
		}

		/// <summary>
		/// INTERNAL: Gets the internal implementation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal FittingModelCollection Implementation
		{
			get
			{
				// The host is found through the node context, so this is null while the collection
				// is not attached under a host.
				var host = Context.GetService<IFittingModelHost>();

				return host != null ? host.FittingModels : null;
			}
		}

		private void EnsureSynchronized()
		{
			EnsureInvariantHolds(PrivatePropertyNames.InvariantKeeper);
		}

		/// <summary>
		/// INTERNAL: Synchronizes this collection with its internal implementation.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void SynchronizeCollection()
		{
			// Existing wrappers are reused for models that are still present, so callers holding a
			// line keep a live object after a resync.
			var oldModelsToOldNodes = new Dictionary<ReferenceLineFittingModel, ReferenceLine>(Count + 1);
			foreach (var oldNode in this)
			{
				if (oldNode.Implementation != null)
				{
					oldModelsToOldNodes[oldNode.Implementation] = oldNode;
				}
			}

			var newModels = Implementation;
			var newNodes = new List<ReferenceLine>(newModels.Count);
			// The result follows the model collection order and skips every model that is not a
			// reference-line model.
			foreach (var newModel in newModels)
			{
				if (newModel is ReferenceLineFittingModel fittingModel)
				{
					ReferenceLine newNode;
					if (!oldModelsToOldNodes.TryGetValue(fittingModel, out newNode))
					{
						newNode = new ReferenceLine(fittingModel);
					}

					newNodes.Add(newNode);
				}
			}

			// Replacing in one step drops wrappers whose models are gone and adds wrappers for new
			// models.
			InternalReplaceAll(newNodes);
		}

		private ReferenceLineFittingModel AddNew(ScaleAxis axis)
		{
			return Implementation.AddNewReferenceLine(axis);
		}

		/// <summary>
		/// Contains property names for the <see cref="ReferenceLineCollection"/> class.
		/// </summary>
		#pragma warning disable 618
		[Obsolete("Use FittingModels instead.")]
		[ApiVersion("2.0")]
		#pragma warning restore 618
		public new abstract class PropertyNames : DocumentNodeListBase<ReferenceLine>.PropertyNames
		{
			/// <summary>
			/// Constructor.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName InvariantKeeper = CreatePropertyName("InvariantKeeper");
		}
	}
}
