/*
 * Holds one visualization scale's settings as undoable document properties: near and far spans,
 * the dock, and the label layout, with the dock and the label layout also kept per category. The
 * effective dock per category is a runtime property, ScaleDockAssignment, which merges the
 * user-set docks with an automatic assignment; declared triggers tell it when to recompute.
 * Serialization writes the current format and also reads older persisted versions, converting
 * single values into category-keyed dictionaries. Render settings are built from these values, and
 * GetAlignment turns a dock into a concrete side.
 */
namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Drawing;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.ImmutableCollections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents a scale element for a visualization.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(45, 0)]
	[PersistenceCompatibilityFieldRemoved(45, 0, "LabelLayout", typeof(ScaleLabelLayout))]
	[PersistenceCompatibilityFieldAdded(45, 0, "LabelLayout", typeof(CategoryKey))]
	public sealed class Scale : ScaleBase
	{
		#region Nested class PropertyNames

		/// <summary>
		/// Contains all properties names for the <see cref="Scale"/> node.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : ScaleBase.PropertyNames
		{
			/// <summary>
			/// A property name.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName NearSpan = DocumentNode.PropertyNames.CreatePropertyName("NearSpan");

			/// <summary>
			/// A property name.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName FarSpan = DocumentNode.PropertyNames.CreatePropertyName("FarSpan");

			/// <summary>
			/// Identifies the Dock-property.
			/// </summary>
			[ApiVersion("2.1.0")]
			public static readonly PropertyName Dock = DocumentNode.PropertyNames.CreatePropertyName("Dock");

			/// <summary>
			/// These four names back the internal dock state; InitRuntimeNodes exposes the public
			/// Dock name only as an event relay over the first three.
			/// </summary>
			internal static readonly PropertyName UserSetScaleDock = DocumentNode.PropertyNames.CreatePropertyName("UserSetScaleDock");
			internal static readonly PropertyName IgnoreAutomaticScaleDockAssignment = DocumentNode.PropertyNames.CreatePropertyName("IgnoreAutomaticScaleDockAssignment");
			internal static readonly PropertyName AutomaticScaleDockAssignment = DocumentNode.PropertyNames.CreatePropertyName("AutomaticScaleDockAssignment");
			internal static readonly PropertyName ScaleDockAssignment = DocumentNode.PropertyNames.CreatePropertyName("ScaleDockAssignment");

			/// <summary>
			/// A property name for the label algorithm property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName LabelLayout = DocumentNode.PropertyNames.CreatePropertyName("LabelLayout");
		}

		#endregion

		/// <summary>
		/// Both spans start at -1F in the constructor; Span and NearSpan read and write the same
		/// nearSpan field.
		/// </summary>
		private readonly UndoableProperty<float> nearSpan;
		private readonly UndoableProperty<float> farSpan;

		/// <summary>
		/// Holds category-keyed docks set by the user; the Dock setter replaces its whole contents
		/// with a single CategoryKey.Empty entry.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, ScaleDock> userSetScaleDock;
		private readonly UndoableProperty<bool> ignoreAutomaticScaleDockAssignment;
		private readonly UndoableProperty<AutomaticScaleDockAssignment> automaticScaleDockAssignment;
		/// <summary>
		/// This value is computed, not stored: GetObjectData never writes it, and both constructors
		/// rebuild it through InitRuntimeNodes.
		/// </summary>
		private readonly RuntimeProperty<ScaleDockAssignment> scaleDockAssignment;

		/// <summary>
		/// Built over the scale itself, while indexedLabelAlgorithm wraps only its dictionary.
		/// </summary>
		private readonly IndexedScaleDock indexedDock;

		/// <summary>
		/// Per-category label layouts; data persisted before 45.0 is loaded into it under
		/// CategoryKey.Empty.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, ScaleLabelLayout> labelAlgorithm;

		/// <summary>
		/// Not serialized, so the deserialization constructor rebuilds it from labelAlgorithm once
		/// that dictionary is loaded.
		/// </summary>
		[NonSerialized]
		private readonly IndexedScaleLabelLayout indexedLabelAlgorithm;

		[DoNotUseOutsideAssembly]
		internal Scale(string name, Alignment alignment)
			: base(name, alignment)
		{
			this.CreateProperty(PropertyNames.NearSpan, out this.nearSpan, -1F);
			this.CreateProperty(PropertyNames.FarSpan, out this.farSpan, -1F);

			// The dock properties are created before IndexedScaleDock is built over this scale and
			// before its RootValue is set.
			this.CreateProperty(PropertyNames.UserSetScaleDock, out this.userSetScaleDock);
			this.CreateProperty(PropertyNames.IgnoreAutomaticScaleDockAssignment, out this.ignoreAutomaticScaleDockAssignment, false);
			this.CreateProperty(PropertyNames.AutomaticScaleDockAssignment, out this.automaticScaleDockAssignment, new AutomaticScaleDockAssignment());
			this.indexedDock = new IndexedScaleDock(this);
			// Left and bottom scales start docked Near, all others Far; GetAlignment maps that
			// dock back to a side.
			this.indexedDock.RootValue = (alignment == Alignment.Left || alignment == Alignment.Bottom) ? ScaleDock.Near : ScaleDock.Far;

			// The dictionary must exist before the wrapper is built over it; the root layout then
			// defaults to MaximumNumberOfTicks.
			this.CreateProperty(PropertyNames.LabelLayout, out this.labelAlgorithm);
			this.indexedLabelAlgorithm = new IndexedScaleLabelLayout(this.labelAlgorithm);
			this.indexedLabelAlgorithm.RootValue = ScaleLabelLayout.MaximumNumberOfTicks;

			// Runs last in both constructors, after every property its trigger and computer use
			// has been created.
			this.InitRuntimeNodes(out this.scaleDockAssignment);
		}

		private Scale(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The persisted version decides which stored format each group of properties is read
			// from.
			PersistenceVersionAttribute version = this.GetPersistedVersion(info, context, typeof(Scale));

			this.DeserializeProperty(info, context, PropertyNames.NearSpan, out this.nearSpan);
			this.DeserializeProperty(info, context, PropertyNames.FarSpan, out this.farSpan);

			if (version.GreaterThanOrEqual(45, 0))
			{
				this.DeserializeProperty(info, context, PropertyNames.LabelLayout, out this.labelAlgorithm);
			}
			else
			{
				// For backwards compatibility: before 45.0, this was the serialization format
				this.CreateProperty(PropertyNames.LabelLayout, out this.labelAlgorithm);
				// Between 8.0 and 45.0 a single ScaleLabelLayout was stored under the LabelLayout
				// name; for example, a stored value X becomes {Empty: X}. Before 8.0 nothing was
				// stored, so the default is used.
				if (version.GreaterThanOrEqual(8, 0))
				{
					this.labelAlgorithm[CategoryKey.Empty] = (ScaleLabelLayout)info.GetValue(PropertyNames.LabelLayout.Internals.Name, typeof(ScaleLabelLayout));
				}
				else
				{
					this.labelAlgorithm[CategoryKey.Empty] = ScaleLabelLayout.MaximumNumberOfTicks;
				}
			}
			this.indexedLabelAlgorithm = new IndexedScaleLabelLayout(this.labelAlgorithm);
			// The separate dock properties exist from 10.10 on; older data kept the docks as
			// key-value pairs under the Dock name.
			if (version.GreaterThanOrEqual(10, 10))
			{
				this.DeserializeProperty(info, context, PropertyNames.UserSetScaleDock, out this.userSetScaleDock);
				this.DeserializeProperty(info, context, PropertyNames.IgnoreAutomaticScaleDockAssignment, out this.ignoreAutomaticScaleDockAssignment);
				this.DeserializeProperty(info, context, PropertyNames.AutomaticScaleDockAssignment, out this.automaticScaleDockAssignment);
				this.indexedDock = new IndexedScaleDock(this);
			}
			else
			{
				this.CreateProperty(PropertyNames.UserSetScaleDock, out this.userSetScaleDock);
				this.CreateProperty(PropertyNames.IgnoreAutomaticScaleDockAssignment, out this.ignoreAutomaticScaleDockAssignment, false);
				this.CreateProperty(PropertyNames.AutomaticScaleDockAssignment, out this.automaticScaleDockAssignment, new AutomaticScaleDockAssignment());
				this.indexedDock = new IndexedScaleDock(this);
				// The pairs are read now but added only in a post-deserialization callback.
				// IgnoreAutomaticScaleDockAssignment stays false, so these docks are merged with
				// the automatic assignment rather than replacing it.
				var entries = DocumentNode.GetSerializationInfoArrayOfKeyValuePairs<CategoryKey, ScaleDock>(info, context, PropertyNames.Dock);
				DeserializationContext.AddPostDeserializationCallback(
					context,
					() =>
						{
							foreach (var e in entries)
							{
								this.userSetScaleDock.Add(e);
							}
						});
			}

			this.InitRuntimeNodes(out this.scaleDockAssignment);
		}

		/// <summary>
		/// Wires the derived values: Span fires when NearSpan changes, and Dock fires when any of
		/// the three dock source properties changes.
		/// </summary>
		private void InitRuntimeNodes(out RuntimeProperty<ScaleDockAssignment> scaleDockAssignmentRtp)
		{
			// Span is an alias of NearSpan, so a change to NearSpan is also reported as a change
			// to Span.
			this.CreateEventRelay(PropertyNames.Span, new StatelessDependencyDeclarer(_ => Trigger.CreatePropertyTrigger(this, PropertyNames.NearSpan)));

			this.CreateRuntimeProperty(PropertyNames.ScaleDockAssignment, out scaleDockAssignmentRtp, ScaleDockAssignmentTrigger, ScaleDockAssignmentCompute);
			this.CreateEventRelay(
				PropertyNames.Dock,
				new StatelessDependencyDeclarer(_ => Trigger.CreatePropertyTrigger(this, PropertyNames.AutomaticScaleDockAssignment, PropertyNames.UserSetScaleDock, PropertyNames.IgnoreAutomaticScaleDockAssignment)));
		}

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			this.SerializeProperty(info, context, this.nearSpan);
			this.SerializeProperty(info, context, this.farSpan);

			this.SerializeProperty(info, context, this.userSetScaleDock);
			this.SerializeProperty(info, context, this.ignoreAutomaticScaleDockAssignment);
			this.SerializeProperty(info, context, this.automaticScaleDockAssignment);

			// When persisting for a version before 45.0, only the root layout is written as a
			// single value, the format the pre-45 branch of the deserialization constructor reads;
			// per-category layouts are not written.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(45, 0))
			{
				this.SerializeProperty(info, context, this.labelAlgorithm);
			}
			else
			{
				info.AddValue(PropertyNames.LabelLayout.Internals.Name, this.indexedLabelAlgorithm.RootValue);
			}
		}

		/// <summary>
		/// Gets or sets the span of this scale (the width for a vertical scale and the height for a horizontal scale).
		/// </summary>
		[ApiVersion("2.0")]
		public override float Span
		{
			get
			{
				// Reads nearSpan, exactly as NearSpan does; FarSpan is independent of Span.
				return this.nearSpan.Value;
			}

			set
			{
				this.nearSpan.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the near span (the width for a vertical scale and the height for a horizontal scale).
		/// </summary>
		[ApiVersion("2.1.0")]
		public float NearSpan
		{
			get
			{
				return this.nearSpan.Value;
			}

			set
			{
				this.nearSpan.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the far span (the width for a vertical scale and the height for a horizontal scale).
		/// </summary>
		[ApiVersion("2.1.0")]
		public float FarSpan
		{
			get
			{
				return this.farSpan.Value;
			}

			set
			{
				this.farSpan.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the dock of this scale.
		/// </summary>
		[ApiVersion("2.1.0")]
		public ScaleDock Dock
		{
			get
			{
				return this.indexedDock.RootValue;
			}

			set
			{
				// One transaction clears every per-category override, stores the value under
				// CategoryKey.Empty and turns off the automatic merge. For example, {A: Far, B:
				// Near} set to Near gives an assignment of just {Empty: Near}.
				this.Transactions.ExecuteTransaction(() =>
				{
					this.userSetScaleDock.Clear();
					this.userSetScaleDock[CategoryKey.Empty] = value;
					this.IgnoreAutomaticScaleDockAssignment = true;
				});
			}
		}

		/// <summary>
		/// Gets the indexed docking.
		/// </summary>
		[ApiVersion("2.1.0")]
		public IndexedScaleDock IndexedDock
		{
			get
			{
				// Throws InvalidOperationException when the ancestor ScaleAxis configuration does
				// not support multiple scalings; Dock stays usable either way.
				if (!this.Context.GetAncestor<ScaleAxis>().Configuration.SupportsMultipleScalings)
				{
					throw new InvalidOperationException("Individual scaling is not supported for this axis.");
				}

				return this.indexedDock;
			}
		}

		internal bool IgnoreAutomaticScaleDockAssignment
		{
			get
			{
				return this.ignoreAutomaticScaleDockAssignment.Value;
			}

			set
			{
				this.ignoreAutomaticScaleDockAssignment.Value = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal AutomaticScaleDockAssignment AutomaticScaleDockAssignment
		{
			get
			{
				return this.automaticScaleDockAssignment.Value;
			}

			set
			{
				this.automaticScaleDockAssignment.Value = value;
			}
		}

		/// <summary>
		/// When the automatic assignment is ignored, the result is a copy of the user docks.
		/// Otherwise the user entries are kept and automatic entries fill only keys that are
		/// missing: user {A: Far} and automatic {A: Near, B: Near} give {A: Far, B: Near}.
		/// </summary>
		private static readonly StatelessPropertyComputer<ScaleDockAssignment> ScaleDockAssignmentCompute = node =>
			{
				var scale = (Scale)node;

				if (scale.IgnoreAutomaticScaleDockAssignment)
				{
					return new ScaleDockAssignment(new ImmutableDictionary<CategoryKey, ScaleDock>(scale.userSetScaleDock));
				}

				var builder = new ImmutableDictionaryBuilder<CategoryKey, ScaleDock>(scale.userSetScaleDock);
				foreach (var kvp in scale.AutomaticScaleDockAssignment.Value.Mapping)
				{
					var key = kvp.Key;
					if (!builder.ContainsKey(key))
					{
						builder.Add(kvp.Key, kvp.Value);
					}
				}

				return new ScaleDockAssignment(builder.Build());
			};

		/// <summary>
		/// Recomputes when the user docks or the ignore flag change, when
		/// AutomaticScaleDockAssignment is replaced, or when the Value of the current assignment
		/// instance changes.
		/// </summary>
		private static readonly StatelessDependencyDeclarer ScaleDockAssignmentTrigger = node =>
			{
				var scale = (Scale)node;
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(scale, PropertyNames.UserSetScaleDock, PropertyNames.IgnoreAutomaticScaleDockAssignment),
					Trigger.CreateMutablePropertyTrigger(
						scale,
						PropertyNames.AutomaticScaleDockAssignment,
						(AutomaticScaleDockAssignment automaticScaleDockAssignment) => Trigger.CreatePropertyTrigger(
							automaticScaleDockAssignment,
							StatefulRuntimeProperty<ScaleDockAssignment>.PropertyNames.Value)));
			};

		[DoNotUseOutsideAssembly]
		internal UndoableDictionary<CategoryKey, ScaleDock> UserSetScaleDock
		{
			get
			{
				return this.userSetScaleDock;
			}
		}

		[DoNotUseOutsideAssembly]
		internal ScaleDockAssignment ScaleDockAssignment
		{
			get
			{
				return this.scaleDockAssignment.Value;
			}
		}

		/// <summary>
		/// Derived from Dock, not the stored alignment; base.Alignment only decides whether
		/// GetAlignment maps to a horizontal or a vertical side.
		/// </summary>
		internal override Alignment Alignment
		{
			get
			{
				var scaleDock = this.Dock;
				return this.GetAlignment(scaleDock);
			}
		}

		/// <summary>
		/// Uses the scale-wide label settings; the multiple-scales variant below differs only in
		/// taking the side from the given docking.
		/// </summary>
		internal ScaleRenderSettings CreateSingleScaleRenderSettings()
		{
			return new ScaleRenderSettings(this.Alignment, this.FontInternal, this.FontInfo, this.Formatting, this.DefaultFormatting, this.Model, this.ShowLabels, this.LabelOrientation, this.TicksOnMidpoint, this.ParallelLabels, this.IsHorizontal, 4F, this.MaximumNumberOfTicks, this.LabelLayout);
		}

		internal ScaleRenderSettings CreateMultipleScalesRenderSettings(ScaleDock docking)
		{
			return new ScaleRenderSettings(this.GetAlignment(docking), this.FontInternal, this.FontInfo, this.Formatting, this.DefaultFormatting, this.Model, this.ShowLabels, this.LabelOrientation, this.TicksOnMidpoint, this.ParallelLabels, this.IsHorizontal, 4F, this.MaximumNumberOfTicks, this.LabelLayout);
		}

		/// <summary>
		/// Reads the per-dock indexed values with docking as the index and always puts ticks on
		/// midpoints. Labels count as parallel when their orientation matches the scale's
		/// direction, so a horizontal scale with Vertical labels gets false.
		/// </summary>
		internal ScaleRenderSettings CreateDualScaleRenderSettings(ScaleDock docking)
		{
			var showLabels = this.IndexedShowLabels[docking];
			var labelOrientation = this.IndexedLabelOrientation[docking];
			var isHorizontal = this.IsHorizontal;
			var parallelLabels = (isHorizontal && labelOrientation == Application.Visuals.LabelOrientation.Horizontal) || (!isHorizontal && labelOrientation == Application.Visuals.LabelOrientation.Vertical);
			var maximumNumberOfTicks = this.IndexedMaximumNumberOfTicks[docking];
			var labelLayout = this.IndexedScaleLabelLayout[docking];
			return new ScaleRenderSettings(this.GetAlignment(docking), this.FontInternal, this.FontInfo, this.Formatting, this.DefaultFormatting, this.Model, showLabels, labelOrientation, true, parallelLabels, isHorizontal, 4F, maximumNumberOfTicks, labelLayout);
		}

		/// <summary>
		/// Top or Bottom base alignments map Near to Bottom and anything else to Top; all other
		/// alignments map Near to Left and anything else to Right. The default branch covers Far
		/// and any other dock value.
		/// </summary>
		internal Alignment GetAlignment(ScaleDock scaleDock)
		{
			var currentAlignment = base.Alignment;
			var horizontalAlignment = (currentAlignment == Components.Alignment.Bottom || currentAlignment == Components.Alignment.Top);
			switch (scaleDock)
			{
				case ScaleDock.Near:
					return horizontalAlignment ? Components.Alignment.Bottom : Components.Alignment.Left;
				default:
					return horizontalAlignment ? Components.Alignment.Top : Components.Alignment.Right;
			}
		}

		/// <summary>
		/// Gets or sets the label layout.
		/// </summary>
		[ApiVersion("3.3.0")]
		public ScaleLabelLayout LabelLayout
		{
			get
			{
				return this.indexedLabelAlgorithm.RootValue;
			}

			set
			{
				this.indexedLabelAlgorithm.RootValue = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal override ScaleLabelLayout LabelLayoutInternal
		{
			get
			{
				return this.LabelLayout;
			}
		}

		/// <summary>
		/// Gets the indexed <see cref="ScaleLabelLayout"/>.
		/// </summary>
		[ApiVersion("10.9.0")]
		public IndexedScaleLabelLayout IndexedScaleLabelLayout
		{
			get { return this.indexedLabelAlgorithm; }
		}

		/// <summary>
		/// An empty key sets the root layout through LabelLayout; any other key sets that
		/// category's entry.
		/// </summary>
		internal void SetScaleLabelLayout(CategoryKey key, ScaleLabelLayout value)
		{
			if (key.IsEmpty)
			{
				this.LabelLayout = value;
			}
			else
			{
				this.IndexedScaleLabelLayout[key] = value;
			}
		}

		/// <summary>
		/// A horizontal handle uses the drag height and a vertical one the negated width, and the
		/// result is clamped to AvailableSpanRange. For example, OriginalWidth 40 with a vertical
		/// drag of Width 10 gives diff -10 and Clamp(30).
		/// </summary>
		internal void OnResizeFarSpan(ResizeHandle resizeHandle, Size size)
		{
			int diff = resizeHandle.IsHorizontal ? size.Height : -size.Width;
			this.FarSpan = resizeHandle.AvailableSpanRange.Clamp(resizeHandle.OriginalWidth + diff);
		}

		/// <summary>
		/// Copies the Scale-specific values only when the source is a Scale. Dock goes through its
		/// setter, so the existing user overrides are cleared and the automatic assignment is
		/// ignored.
		/// </summary>
		internal override void InitFrom(ScaleBase sourceScale)
		{
			base.InitFrom(sourceScale);
			var source = sourceScale as Scale;
			if (source == null)
			{
				return;
			}

			this.Dock = source.Dock;
			this.FarSpan = source.FarSpan;
			this.NearSpan = source.NearSpan;
			this.LabelLayout = sourceScale.LabelLayoutInternal;
		}

		/// <summary>
		/// Replaces both dictionaries wholesale. The automatic assignment is rebuilt from the
		/// source's LastEvaluatedValue instead of sharing the source's instance.
		/// </summary>
		internal override void CopyIndexedProperties(ScaleBase from)
		{
			base.CopyIndexedProperties(from);

			var scale = from as Scale;
			if (scale != null)
			{
				this.AutomaticScaleDockAssignment = new AutomaticScaleDockAssignment(scale.AutomaticScaleDockAssignment.LastEvaluatedValue);
				this.IgnoreAutomaticScaleDockAssignment = scale.IgnoreAutomaticScaleDockAssignment;
				this.userSetScaleDock.ReplaceAll(scale.userSetScaleDock);
				this.labelAlgorithm.ReplaceAll(scale.labelAlgorithm);
			}
		}
	}
}
