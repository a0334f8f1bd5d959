using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application {
	/// <summary>
	/// Represents the collection of <see cref="Panel"/> objects.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public class PanelCollection : DocumentNode, IEnumerable<Panel> {
		/// <summary>
		/// Contains the property names used by the <see cref="PanelCollection"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// Holds the name #Items#.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		/// <summary>
		/// Holds at most one panel per concrete panel type, because AddNew refuses a type that
		/// Contains already finds.
		/// </summary>
		private readonly UndoableList<Panel> items;

		/// <summary>
		/// Gets the number of <see cref="Panel"/> objects.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count {
			get { return items.Count; }
		}

		/// <summary>
		/// Gets whether the specified type exists in this collection or not.
		/// </summary>
		/// <typeparam name="T">The type that should be used when checking for existence.</typeparam>
		/// <returns><c>true</c> if the specified type exists, otherwise <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public bool Contains<T>() where T : Panel {
			Panel item;
			// Matching uses IsInstanceOfType, so a subclass instance of T also counts as present.
			return TryGetPanel(typeof(T), out item);
		}

		/// <summary>
		/// Gets whether the specified type exists in this collection or not.
		/// </summary>
		/// <param name="typeId">The type identifier that should be used when checking for existence.</param>
		/// <returns><c>true</c> if the specified type exists, otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="typeId"/></exception>
		[ApiVersion("2.0")]
		public bool Contains(TypeIdentifier typeId) {
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			// A type identifier with no registered factory is reported as absent, not as an error.
			PanelFactory panelFactory = Context.GetService<PanelRegistry>().FindFactory(typeId);
			if (panelFactory == null) {
				return false;
			}
			Panel item;
			return TryGetPanel(panelFactory.PanelType, out item);
		}

		/// <summary>
		/// Gets whether the specified type exists in this collection or not.
		/// </summary>
		/// <param name="panelType">The type of the Panel to check for.</param>
		/// <returns><c>true</c> if the specified type exists, otherwise <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public bool Contains(Type panelType) {
			Panel item;
			return TryGetPanel(panelType, out item);
		}

		/// <summary>
		/// Gets whether the IPanel exists in this collection or not.
		/// </summary>
		/// <param name="panel">The IPanel to check for.</param>
		/// <returns><c>true</c> if the specified IPanel exists, otherwise <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public bool Contains(Panel panel) {
			Robustness.ValidateArgumentNotNull("panel", panel);
			return items.Contains(panel);
		}

		/// <summary>
		/// Gets an object of the specified type.
		/// </summary>
		/// <typeparam name="T">The type that should be used when looking for the existing object.</typeparam>
		/// <param name="panel">The existing object, if any; otherwise <c>null</c>.</param>
		/// <returns><c>true</c> if an existing object was found, otherwise <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public bool TryGetPanel<T>(out T panel) where T : Panel {
			Panel basePanel;
			bool found = TryGetPanel(typeof(T), out basePanel);
			// When nothing is found basePanel is null, and casting null to T returns null, so the
			// out value is null.
			panel = (T) basePanel;
			return found;
		}

		/// <summary>
		/// Gets an object of the specified type.
		/// </summary>
		/// <param name="typeId">The type identifier that should be used when looking for the existing object.</param>
		/// <param name="panel">The existing object, if any; otherwise <c>null</c>.</param>
		/// <returns><c>true</c> if an existing object was found, otherwise <c>false</c>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="typeId"/></exception>
		[ApiVersion("2.0")]
		public bool TryGetPanel(TypeIdentifier typeId, out Panel panel) {
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			PanelFactory panelFactory = Context.GetService<PanelRegistry>().FindFactory(typeId);
			if (panelFactory == null) {
				panel = null;
				return false;
			}
			return TryGetPanel(panelFactory.PanelType, out panel);
		}

		/// <summary>
		/// Returns the first panel that is an instance of panelType, in list order. A base type can
		/// therefore match a panel of a derived type.
		/// </summary>
		internal bool TryGetPanel(Type panelType, out Panel panel) {
			Robustness.ValidateArgumentNotNull("panelType", panelType);
			foreach (Panel candidate in items) {
				if (panelType.IsInstanceOfType(candidate)) {
					panel = candidate;
					return true;
				}
			}
			panel = null;
			return false;
		}

		internal bool TryGetPanel(Guid nodeId, out Panel panel) {
			// Compares the persistent node id, not the reference, so a panel can be found again
			// after cloning when node ids are kept.
			panel = this.FirstOrDefault(p => p.DocumentNodeId.Equals(nodeId));
			return panel != null;
		}

		/// <summary>
		/// Adds a new object of the specified type.
		/// </summary>
		/// <typeparam name="T">The type that should be used when adding the new object.</typeparam>
		/// <returns>The instance of the created object.</returns>
		/// <exception cref="ArgumentException">Thrown if another T already exists in the collection.</exception>
		[ApiVersion("2.0")]
		public T AddNew<T>() where T : Panel {
			return (T) AddNew(typeof(T));
		}

		/// <summary>
		/// Adds a new object of the specified type.
		/// </summary>
		/// <param name="typeId">The type identifier that should be used when creating the new object.</param>
		/// <returns>The new instance of the created object.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="typeId"/></exception>
		/// <exception cref="ArgumentException">Thrown if another object of the same type already exists in the collection.</exception>
		[ApiVersion("2.0")]
		public Panel AddNew(TypeIdentifier typeId) {
			Robustness.ValidateArgumentNotNull("typeId", typeId);

			PanelFactory panelFactory = Context.GetService<PanelRegistry>().FindFactory(typeId);
			if (panelFactory == null) {
				// An unregistered identifier returns null instead of throwing, unlike the Type
				// overload, which throws.
				return null;
			}

			return AddNew(panelFactory.PanelType);
		}

		internal Panel AddNew(Type panelType) {
			Robustness.ValidateArgumentNotNull("panelType", panelType);
			if (!(typeof(Panel)).IsAssignableFrom(panelType)) {
				throw new ArgumentException(Localization.Format("The specified type \"{0}\" must be derived from Panel.",
								panelType.FullName));
			}

			// This check also rejects a base type when a derived panel is present, because
			// Contains matches by instance type.
			if (Contains(panelType)) {
				throw new ArgumentException(Localization.Format("The specified type \"{0}\" already exists in this collection.",
								panelType.FullName));
			}

			PanelFactory factory = Context.GetService<PanelRegistry>().FindFactory(panelType);
			if (factory == null) {
				throw new ArgumentException(Localization.Format("The specified type \"{0}\" is not a registered side panel.",
								panelType.FullName));
			}

			Panel createdPanel = null;
			// The factory runs inside the outer transaction, so an exception while creating the
			// panel undoes the whole add.
			Transactions.ExecuteTransaction(delegate {
				createdPanel = factory.Create(this);
				InternalTransaction(delegate {
					items.Add(createdPanel);
					// Docking placement must be set before the indices are updated, because
					// UpdateIndicesAfterAdding reads the new panel's region and index.
					createdPanel.DockingPlacement = factory.PreferredDockingPlacement;
					createdPanel.PanelState = factory.PreferredPanelState;
					// Shifts panels at the same or a higher index in that region up by one. For
					// example, adding at index 1 with panels at 0, 1 and 2 moves them to 0, 2 and
					// 3.
					UpdateIndicesAfterAdding(createdPanel);
				});
			});
			return createdPanel;
		}

		/// <summary>
		/// Calls AutoConfigure on all panels.
		/// </summary>
		[ApiVersion("2.0")]
		public void AutoConfigure() {
			AutoConfigure(null);
		}

		/// <summary>
		/// Copies the content of another collection onto this collection so that the two collections become the same.
		/// </summary>
		/// <remarks>
		/// <para>The expert writer must be aware of that <see cref="Panel"/> objects not included in the source collection 
		/// will <em>not</em> be deleted from the target collection by a call to this method.</para>
		/// <para>If <paramref name="source"/> is <c>null</c>, the call will behave
		/// exactly as if the method without any parameters was used.</para>
		/// </remarks>
		/// <param name="source">The source collection to copy from, or <c>null</c> to indicate copying from all panels.</param>
		[ApiVersion("2.0")]
		public void AutoConfigure(PanelCollection source) {
			Transactions.ExecuteTransaction(delegate {
				if (source == null) {
					foreach (Panel panel in this) {
						panel.InternalAutoConfigure(null);
					}
				} else {
					PanelRegistry registry = Context.GetService<PanelRegistry>();
					foreach (Panel sourcePanel in source) {
						// Source panels whose type has no registered factory here are skipped,
						// because AddNew would throw for them.
						if (registry.FindFactory(sourcePanel.GetType()) != null) {
							Panel panel;
							if (!TryGetPanel(sourcePanel.GetType(), out panel)) {
								panel = AddNew(sourcePanel.GetType());
							}
							// AddNew(Type) throws rather than returning null. The null check
							// guards against a factory whose Create returns null.
							if (panel != null) {
								panel.InternalAutoConfigure(sourcePanel);
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// Add an item directly without right type/type existance test garanty to the internal list without put it on transaction log.
		/// </summary>
		/// <remarks>
		/// Only for internal usage.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal void InternalAdd(Panel panel) {
			// Skips the duplicate check, the type check and index renumbering, so the caller must
			// keep one panel per type and consistent indices.
			items.Add(panel);
		}

		/// <summary>
		/// Only docked panels are moved. Floating or hidden panels keep their placement unchanged.
		/// </summary>
		internal void Move(Panel panel, PanelRegion toRegion, int toIndex) {
			if (panel.PanelState != PanelState.Docked) {
				return;
			}
			if (panel.DockingPlacement.Region == toRegion && panel.DockingPlacement.Index == toIndex) {
				return;
			}
			InternalTransaction(delegate {
				// Closing the gap must happen before the new placement is set, because the removal
				// condition reads the panel's old region and index.
				UpdateIndicesBeforeRemoval(panel);
				// toIndex is not clamped, so a value past the end of the region leaves a gap in
				// the numbering.
				panel.DockingPlacement = new DockingPlacement(toRegion, toIndex);
				UpdateIndicesAfterAdding(panel);
			});
		}

		/// <summary>
		/// Remove an item directly without any internal sanity or legal test and without put it on transaction log.
		/// </summary>
		/// <remarks>
		/// Only for internal usage.
		/// </remarks>
		[DoNotUseOutsideAssembly]
		internal void Remove(Panel panel) {
			// Does not close the index gap left in the region, so the remaining indices can become
			// non-contiguous.
			items.Remove(panel);
		}

		internal PanelCollection() {
			// The list is created as a document property named Items, which makes changes to it
			// undoable and persisted.
			CreateProperty(PropertyNames.Items, out items);
		}

		private void UpdateIndicesBeforeRemoval(Panel panelToRemove) {
			Func<Panel, bool> indexCondition =
				currentPanel =>
				currentPanel != panelToRemove && currentPanel.DockingPlacement.Region == panelToRemove.DockingPlacement.Region &&
				currentPanel.DockingPlacement.Index > panelToRemove.DockingPlacement.Index;

			// The matches are copied to a list first, because changing placements while Where is
			// still enumerating the items would be unsafe.
			var panelsAffectedByChangedDockingPlacement = new List<Panel>(items.Where(indexCondition));

			panelsAffectedByChangedDockingPlacement.ForEach(delegate(Panel currentPanel) {
				// Shifts panels after the removed one down by one. For example, removing index 1
				// from 0, 1, 2 and 3 leaves 0, 1 and 2.
				currentPanel.DockingPlacement = currentPanel.DockingPlacement.CreateModified(-1);
			});
		}

		private void UpdateIndicesAfterAdding(Panel addedPanel) {
			PanelRegion affectedRegion = addedPanel.DockingPlacement.Region;
			int affectedIndex = addedPanel.DockingPlacement.Index;

			Func<Panel, bool> indexCondition = currentPanel =>
																						 currentPanel != addedPanel && currentPanel.DockingPlacement.Region == affectedRegion &&
																						 !(currentPanel.DockingPlacement.Index < affectedIndex);

			var panelsAffectedByChangedDockingPlacement = new List<Panel>(items.Where(indexCondition));

			panelsAffectedByChangedDockingPlacement.ForEach(delegate(Panel currentPanel) {
				currentPanel.DockingPlacement = currentPanel.DockingPlacement.CreateModified(1);
			});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PanelCollection"/> class from serialized data.
		/// </summary>
		protected PanelCollection(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty<Panel>(info, context, PropertyNames.Items, out items);
		}

		/// <summary>
		/// Serializes this collection.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty<Panel>(info, context, items);
		}

		/// <summary>
		/// Returns an enumerator over the <see cref="Panel"/> objects.
		/// </summary>
		[ApiVersion("2.0")]
		public IEnumerator<Panel> GetEnumerator() {
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
