using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a collection of <see cref="ContinuousColorEntry"/>.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[Obsolete("Use Coloring and ContinuousColorRule instead.")]
	public class ContinuousColorEntryCollection : DocumentNodeListBase<ContinuousColorEntry>
	{
		internal ContinuousColorEntryCollection() {
		}

		#region Private property names

		private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			// This class cannot be instantiated.
			protected PrivatePropertyNames() { }
			///<summary>
			///Property name for Items.
			///</summary>
			public static readonly PropertyName Items = CreatePropertyName("_Items_");
		}

		#endregion

		#region InvariantKeeper

		/// <summary>
		/// Declares the explicit event handling performed in this (and sub) classes.
		/// </summary>
		///<exclude/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);
			// When the collection is not a facade, the invariant keeper is registered with a no-op
			// action so that nothing ever synchronizes it.
			Trigger itemsTrigger = CreateRulesTrigger(this, CreateItemsTrigger);
			if (itemsTrigger.Equals(Trigger.NeverTrigger)) {
				eventManager.AddInvariantKeeper(() => { }, PrivatePropertyNames.Items, Trigger.NeverTrigger);
			} else {
				eventManager.AddInvariantKeeper(SynchronizeItems, PrivatePropertyNames.Items, itemsTrigger);
			}

		}

		#endregion

		/// <summary>
		/// Add a new entry to this collection.
		/// </summary>
		/// <param name="color">Color of the new entry.</param>
		/// <param name="method">Scheme method of the new entry.</param>
		[ApiVersion("2.0")]
		public ContinuousColorEntry AddNew(Color color, ColorSchemeMethod method) {
			// Runs as one transaction, because GetRuleForWriting may create a Coloring and a rule
			// before the breakpoint is added.
			ContinuousColorEntry item = null;
			Transactions.ExecuteTransaction(() => {
				ContinuousColorRule rule = GetRuleForWriting();
				if (rule != null) {
					// In facade mode the breakpoint is the real data, and the entry only wraps it.
					// A Value entry starts as a literal built from null.
					ColorBreakpoint breakpoint = rule.Breakpoints.Add(CreateConditionValue(method), color);
					item = new ContinuousColorEntry(breakpoint);
					InternalAdd(item);
				} else {
					item = new ContinuousColorEntry(color, method);
					InternalAdd(item);
				}
			});
			return item;
		}

		/// <summary>
		/// Move an entry in this collection.
		/// </summary>
		/// <param name="oldIndex">Index of the entry to move.</param>
		/// <param name="newIndex">The new index for the entry.</param>
		[ApiVersion("2.0")]
		public void Move(int oldIndex, int newIndex) {
			Transactions.ExecuteTransaction(() => {
				OnAccessingItems();
				ContinuousColorRule rule = GetRuleForWriting();
				if (rule != null) {
					// If the counts differ, the indexes in this list no longer match breakpoint
					// indexes. Each one is translated through its entry's breakpoint, which must
					// therefore be non-null.
					if (Count != rule.Breakpoints.Count) {
						// illegal unsynchronized entries exists, ignore old/new index
						oldIndex = rule.Breakpoints.IndexOf(this[oldIndex].ColorBreakPointReference);
						newIndex = rule.Breakpoints.IndexOf(this[newIndex].ColorBreakPointReference);
					}
					rule.Breakpoints.Move(oldIndex, newIndex);
				} else {
					InternalMove(oldIndex, newIndex);
				}
			});
		}

		/// <summary>
		/// Removes an entry from this collection.
		/// </summary>
		/// <returns>True if the item is removed, false otherwise.</returns>
		[ApiVersion("2.0")]
		public bool Remove(ContinuousColorEntry item) {
			bool removed = false;
			Transactions.ExecuteTransaction(() => {
				OnAccessingItems();
				if (GetImplementingRule() != null) {
					// An entry without a breakpoint cannot be removed while a rule exists, and the
					// method returns false.
					if (item.ColorBreakPointReference != null) {
						removed = item.ColorBreakPointReference.Context.GetAncestor<ColorBreakpointCollection>().Remove(item.ColorBreakPointReference);
					}
				} else {
					removed = InternalRemove(item);
				}
			});

			return removed;
		}

		/// <summary>
		/// Removes the entry at the specified index from this collection.
		/// </summary>
		/// <param name="index"> The zero based index of the entry to remove.</param>
		[ApiVersion("2.0")]
		public void RemoveAt(int index) {
			Transactions.ExecuteTransaction(() => {
				OnAccessingItems();
				if (GetImplementingRule() != null) {
					// This reads the entry before removing it. In facade mode the breakpoint is
					// removed, and this list then catches up through SynchronizeItems.
					ContinuousColorEntry item = this[index];
					if (item.ColorBreakPointReference != null) {
						ColorBreakpointCollection breakpoints = item.ColorBreakPointReference.Context.GetAncestor<ColorBreakpointCollection>();
						breakpoints.RemoveAt(breakpoints.IndexOf(item.ColorBreakPointReference));
					}
				} else {
					InternalRemoveAt(index);
				}
			});
		}

		/// <summary>
		/// Removes all entries from this collection.
		/// </summary>
		[ApiVersion("2.0")]
		public void Clear() {
			Transactions.ExecuteTransaction(() => {
				OnAccessingItems();
				// In facade mode only the breakpoints are cleared, and the entries follow through
				// the invariant keeper.
				ContinuousColorRule rule = GetImplementingRule();
				if (rule != null) {
					rule.Breakpoints.Clear();
				} else {
					InternalClear();
				}
			});
		}

		internal void ReplaceAll(IEnumerable<ContinuousColorEntry> items) {
			InternalReplaceAll(items);
		}

		[DoNotUseOutsideAssembly]
		internal static Trigger CreateRulesTrigger(DocumentNode node, ReferenceTriggerDeclarer<Coloring> declarer) {
			// The scheme is either the node itself or its ancestor, so this works for both a
			// scheme and its entry collection.
			ColorAxis colorAxis = node.Context.GetAncestor<ColorAxis>();
			ContinuousColorScheme scheme = node as ContinuousColorScheme;
			if (scheme == null) {
				scheme = node.Context.GetAncestor<ContinuousColorScheme>();
			}
			if (colorAxis != null && object.Equals(scheme, colorAxis.Continuous.ColorScheme)) {
				CrossTablePlot cross = node.Context.GetAncestor<CrossTablePlot>();
				if (cross != null) {
					// In a cross table, the active Coloring is DefaultNumericReference, which can
					// be replaced, so the trigger is rebound whenever it changes.
					return Trigger.CreateMutablePropertyTrigger<Coloring>(cross.Colorings, ColoringCollection.PropertyNames.DefaultNumericReference, (rule) => declarer(rule));
				} else {
					return declarer(colorAxis.Coloring_TriggerUseOnly);
				}
			} else {
				return Trigger.NeverTrigger;
			}
		}

		/// <summary>
		/// Fires when the list of rules changes, when a breakpoint list changes, or when a
		/// breakpoint's color or value changes.
		/// </summary>
		private static Trigger CreateItemsTrigger(Coloring rules) {
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(rules, Coloring.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(rules, typeof(ColorBreakpointCollection), ColorBreakpointCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(rules, typeof(ColorBreakpoint), ColorBreakpoint.PropertyNames.Color, ColorBreakpoint.PropertyNames.Value)
				);
		}

		/// <summary>
		/// Rebuilds the entries in breakpoint order and reuses the existing entry objects where it
		/// can, so references that callers hold stay valid.
		/// </summary>
		private void SynchronizeItems() {
			ContinuousColorRule impl = null;
			Dictionary<ColorBreakpoint, ContinuousColorEntry> oldEntries = new Dictionary<ColorBreakpoint, ContinuousColorEntry>();
			foreach (ContinuousColorEntry item in InternalGetArray()) {
				// Entries whose breakpoint has been detached, or whose value is not a literal, min
				// or max, are dropped.
				if (item.ColorBreakPointReference != null && item.ColorBreakPointReference.IsAttached && IsSupportedValueType(item.ColorBreakPointReference.Value)) {
					oldEntries.Add(item.ColorBreakPointReference, item);
					// A breakpoint of a coloring that is no longer the implementing one (a replaced
					// default numeric coloring of a cross table) does not lead to the rule.
					if (impl == null && object.Equals(item.ColorBreakPointReference.Context.GetAncestor<Coloring>(), GetImplementingRuleCollection())) {
						impl = item.ColorBreakPointReference.Context.GetAncestor<ContinuousColorRule>();
					}
				}
			}

			// If no surviving entry led to a rule, the current implementing rule is looked up from
			// the tree instead.
			if (impl == null) {
				impl = GetImplementingRule();
			}

			if (impl != null) {
				List<ContinuousColorEntry> items = new List<ContinuousColorEntry>();
				foreach (ColorBreakpoint breakpoint in impl.Breakpoints) {
					ContinuousColorEntry entry = null;
					if (oldEntries.TryGetValue(breakpoint, out entry)) {
						items.Add(entry);
					} else if (IsSupportedValueType(breakpoint.Value)) {
						entry = new ContinuousColorEntry(breakpoint);
						items.Add(entry);
					}
				}
				InternalReplaceAll(items);
			} else {
				// Without a rule nothing backs the entries, so the list is emptied.
				InternalClear();
			}
		}

		private static bool IsSupportedValueType(ConditionValue conditionValue) {
			return conditionValue.Type == ConditionValueType.Literal || conditionValue.Type == ConditionValueType.MinValue || conditionValue.Type == ConditionValueType.MaxValue;
		}

		internal override void OnAccessingItems() {
			base.OnAccessingItems();
			// This makes sure the entries match the breakpoints before any read or change of the
			// list.
			EnsureInvariantHolds(PrivatePropertyNames.Items);
		}

		/// <summary>
		/// The rule is created on demand, so calling this inside a transaction can change the
		/// document.
		/// </summary>
		private ContinuousColorRule GetRuleForWriting() {
			ContinuousColorRule impl = GetImplementingRule();
			if (impl != null) {
				return impl;
			} else {
				Coloring rules = GetImplementingRuleCollectionForWriting();
				if (rules != null) {
					return rules.AddContinuousColorRule();
				} else {
					return null;
				}
			}
		}

		/// <summary>
		/// Returns the continuous color rule in which this facade is presented through.
		/// 
		/// Note: Returns null if no implementing rule exists.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ContinuousColorRule GetImplementingRule() {
			Coloring rule = GetImplementingRuleCollection();
			if (rule != null) {
				return rule.GetContinuousColorRule();
			}
			return null;
		}

		/// <summary>
		/// Returns the collection of expression colorings associated with this continuous color, even if underlying rule collection has not yet been created.
		/// 
		/// Note: Returns null if underlying rules not found.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Coloring GetImplementingRuleCollection() {
			// Only the entries of the axis's continuous scheme are linked to a Coloring.
			if (!IsFacade) {
				return null;
			}
			CrossTablePlot cross = base.Context.GetAncestor<CrossTablePlot>();
			if (cross != null) {
				return cross.Colorings.DefaultNumericReference;
			}
			ColorAxis colorAxis = base.Context.GetAncestor<ColorAxis>();
			if (colorAxis != null) {
				return colorAxis.Coloring;
			}
			return null;
		}

		/// <summary>
		/// Returns the collection of expression colorings associated with this continuous color. Initializes if necessary.
		/// 
		/// Note: Returns null if underlying rules not found.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Coloring GetImplementingRuleCollectionForWriting() {
			if (!IsFacade) {
				return null;
			}
			CrossTablePlot cross = Context.GetAncestor<CrossTablePlot>();
			if (cross != null) {
				// Creates and assigns a default Coloring the first time, so the read-only method
				// can still return null for the same plot.
				if (cross.Colorings.DefaultNumericReference == null) {
					cross.Colorings.DefaultNumericReference = cross.Colorings.AddNew();
				}
				return cross.Colorings.DefaultNumericReference;
			}
			ColorAxis colorAxis = Context.GetAncestor<ColorAxis>();
			if (colorAxis != null) {
				return colorAxis.Coloring;
			}
			return null;
		}

		[DoNotUseOutsideAssembly]
		internal bool IsFacade {
			get {
				ColorAxis colorAxis = Context.GetAncestor<ColorAxis>();
				// Compares by identity with the scheme currently on the axis. Any other collection
				// under the axis is not a facade.
				return colorAxis != null && object.Equals(this, colorAxis.Continuous.ColorScheme.Entries);
			}
		}

		private static ConditionValue CreateConditionValue(ColorSchemeMethod method) {
			if (method == ColorSchemeMethod.Min) {
				return ConditionValue.MinValue;
			} else if (method == ColorSchemeMethod.Max) {
				return ConditionValue.MaxValue;
			} else {
				// A Value entry starts as a literal with a null value. The caller must set the
				// real value afterwards, as ApplyScheme does.
				return ConditionValue.CreateLiteral(null);
			}
		}

		#region region deserialization

		/// This constructor is required for serialization.
		///<exclude/>
		protected ContinuousColorEntryCollection(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		/// <summary>
		/// Sets up serialization info for persisting this class.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
