using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Drawing;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a color scheme that is a continuous range of colors.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	[Obsolete("Use Coloring and ContinuousColorRule instead.")]
	public sealed class ContinuousColorScheme : ColorScheme
	{
		private readonly ContinuousColorEntryCollection colorCollection;
		private readonly UndoableProperty<Color> emptyColor;

		/// <summary>
		/// This constructor is required for serialization.
		/// </summary>
		///<exclude/>
		private ContinuousColorScheme(SerializationInfo info, StreamingContext context)
			: base(info, context) {
				// Entries and EmptyColor are restored before InitRuntimeProperties, so the event
				// relay is set up on fully loaded state.
				DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Entries, out this.colorCollection);
				DeserializeProperty(info, context, PrivatePropertyNames.EmptyColor, out this.emptyColor);
				// The event relay is not saved, so it has to be recreated after deserialization,
				// just as the normal constructor does.
				InitRuntimeProperties();
		}

		/// <summary>
		/// Creates a new instance of ContinuousColorScheme.
		/// </summary>
		internal ContinuousColorScheme(string title) : base(title) {
			CreateReadOnlyProperty(PrivatePropertyNames.Entries, new ContinuousColorEntryCollection(), out this.colorCollection);
			// A new scheme starts with the palette's default empty color.
			CreateProperty(PrivatePropertyNames.EmptyColor, out this.emptyColor, ColorPalette.DefaultEmptyColor);
			InitRuntimeProperties();
		}

		/// <summary>
		/// Forwards changes of the rule-based Coloring's EmptyColor as changes of this scheme's
		/// public EmptyColor.
		/// </summary>
		void InitRuntimeProperties() {
			CreateEventRelay(PropertyNames.EmptyColor, EmptyColorTrigger, default(EventRelayMode));
		}

		/// <summary>
		/// A helper method to create an instance of ContinuousColorScheme that is compatible with the previously released default color scheme.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static ContinuousColorScheme CreateDefaultContinuousColorScheme() {
			var defaultColorScheme = new ContinuousColorScheme(Resources.DefaultSchemeName);
			// The default scheme has two entries, a Min entry followed by a Max entry, in that
			// order.
			defaultColorScheme.Entries.AddNew(ColorPalette.DefaultContinousColorRange.Item1, ColorSchemeMethod.Min);
			defaultColorScheme.Entries.AddNew(ColorPalette.DefaultContinousColorRange.Item2, ColorSchemeMethod.Max);
			return defaultColorScheme;
		}

		/// <summary>
		/// The property names supported by <see cref="ContinuousColorScheme"/>.
		/// </summary>
		[ApiVersion("2.0")]
		[SuppressMessage("Microsoft.Naming", "CA1034:NestedTypesShouldNotBeVisible")]
		public abstract new class PropertyNames : ColorScheme.PropertyNames
		{
			// This class cannot be instantiated.
			///<exclude/>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the EmptyColor property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName EmptyColor = CreatePropertyName("_EmptyColor_");
		}

		/// <summary>
		/// These are the stored names. The saved EmptyColor name, "EmptyColor", is deliberately
		/// different from the public event name, "_EmptyColor_".
		/// </summary>
		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			// This class cannot be instantiated.
			protected PrivatePropertyNames() { }

			/// <summary>
			/// The name of the Entries property.
			/// </summary>
			public static readonly PropertyName Entries = CreatePropertyName("Entries");
			/// <summary>
			/// The name of the EmptyColor property.
			/// </summary>
			public static readonly PropertyName EmptyColor = CreatePropertyName("EmptyColor");
		}

		/// <summary>
		/// This trigger fires only when this scheme is the continuous scheme of a ColorAxis.
		/// Otherwise CreateRulesTrigger returns NeverTrigger.
		/// </summary>
		private static readonly StatelessDependencyDeclarer EmptyColorTrigger = (node) => {
			return ContinuousColorEntryCollection.CreateRulesTrigger(node, (rules) => Trigger.CreatePropertyTrigger(rules, ConditionalColoring.Coloring.PropertyNames.EmptyColor));
		};

		/// <summary>
		/// Gets or sets the color used for empty cells in the current color scheme.
		/// </summary>
		public Color EmptyColor {
			[ApiVersion("2.0")]
			get {
				// When a rule-based Coloring exists it takes precedence, and the locally stored
				// value is used only when no Coloring exists.
				Coloring rule = Entries.GetImplementingRuleCollection();
				return rule != null ? rule.EmptyColor : emptyColor.Value;
			}
			[ApiVersion("2.0")]
			set {
				Coloring rules = null;
				// Runs as one transaction, because finding the rules for writing may create a
				// Coloring, and that creation must be undone together with the color change.
				Transactions.ExecuteTransaction(() => {
					rules = Entries.GetImplementingRuleCollectionForWriting();
					if (rules != null) {
						rules.EmptyColor = value;
					} else {
						emptyColor.Value = value;
					}
				});
			}
		}

		/// <summary>
		/// Gets or sets the collection that represents the range of colors in this scheme.
		/// </summary>
		public ContinuousColorEntryCollection Entries {
			[ApiVersion("2.0")]
			get {
				return colorCollection;
			}
		}

		/// <summary>
		/// Always returns the locally stored value and ignores any Coloring that would normally
		/// take precedence.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal Color Raw_EmptyColor {
			get {
				return emptyColor.Value;
			}
		}

		internal void ApplyScheme(ContinuousColorScheme sourceScheme) {
			Transactions.ExecuteTransaction(() => {
				// Clears first so the result matches the source exactly, and runs in one
				// transaction so the whole replacement is a single undo step.
				colorCollection.Clear();
				foreach (ContinuousColorEntry item in sourceScheme.Entries) {
					ContinuousColorEntry newEntry = Entries.AddNew(item.Color, item.Method);
					// Only entries with the Value method carry a value. Min and Max entries need
					// only their color and method.
					if (item.Method == ColorSchemeMethod.Value) {
						newEntry.TrySetValue(item.Value);
					}
				}
			});
		}

		/// <summary>
		/// A helper method to help serialization
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			// The stored EmptyColor is saved here, not the Coloring value, so a document saved
			// without rules keeps its local value.
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Entries, this.colorCollection);
			SerializeProperty(info, context, this.emptyColor);
		}
	}
}
