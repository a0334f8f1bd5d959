using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Holds visual appearance for the Pie Chart maps marker.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(17, 0)]
	[Serializable]
	public sealed class PieChartVisualAttributes : DocumentNode
	{
		/// <summary>
		/// Contains names of properties that can be used with get/set property methods on <see cref="PieChartVisualAttributes">PieChartVisual Attributes</see> and its sub-nodes.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : Elteno.Dxp.Framework.DocumentModel.DocumentNode.PropertyNames
		{
			#region Property names
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.SortSectorsBySize">SortSectorsBySize</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName SortSectorsBySize = CreatePropertyName("SortSectorsBySize");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.MaxNumberOfLabels">MaxNumberOfLabels</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName MaxNumberOfLabels = CreatePropertyName("MaxNumberOfLabels");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelPercentage">LabelPercentage</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelPercentage = CreatePropertyName("LabelPercentage");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelValue">LabelValue</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelValue = CreatePropertyName("LabelValue");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelCategory">LabelCategory</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelCategory = CreatePropertyName("LabelCategory");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelVisibility">LabelVisibility</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelVisibility = CreatePropertyName("LabelVisibility");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelFont">LabelFont</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelFont = new FontPropertyName("LabelFont", FontCategory.OtherLabels);
			/// <summary>
			/// The name of the property keeping the size of the pie.
			/// </summary>			
			internal static readonly PropertyName PieSize = CreatePropertyName("PieSize");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelPosition">LabelPosition</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelPosition = CreatePropertyName("LabelPosition");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelPercentageLimit">LabelPercentageLimit</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelPercentageLimit = CreatePropertyName("LabelPercentageLimit");
			/// <summary>
			/// The name of the property keeping values for the <see cref="PieChartVisualAttributes.LabelPercentageDecimalDigits">LabelPercentageDecimalDigits</see> property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName LabelPercentageDecimalDigits = CreatePropertyName("LabelPercentageDecimalDigits");
			#endregion
		}

		#region Member Variables
		private readonly UndoableProperty<bool> sortSectorsBySize;
		private readonly UndoableProperty<int> maxNumberOfLabels;
		private readonly UndoableProperty<bool> labelPercentage;
		private readonly UndoableProperty<bool> labelValue;
		private readonly UndoableProperty<bool> labelCategory;
		private readonly UndoableProperty<LabelVisibility> labelVisibility;
		private readonly UndoableProperty<LabelPosition> labelPosition;
		private readonly UndoableProperty<int> labelPercentageLimit;
		private readonly UndoableProperty<float> pieSize;
		private readonly UndoableProperty<int> labelPercentageDecimalDigits;
		#endregion

		#region Constructors
		internal PieChartVisualAttributes()
		{
			// The defaults set here apply only to new nodes; deserialized nodes take their values
			// from the stored document instead.
			CreateProperty(PropertyNames.SortSectorsBySize, out sortSectorsBySize, false);
			// The default of 100 lies within the 0 to 200 range that the MaxNumberOfLabels setter
			// enforces.
			CreateProperty(PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels, 100);
			CreateProperty(PropertyNames.LabelPercentage, out labelPercentage, true);
			CreateProperty(PropertyNames.LabelValue, out labelValue, false);
			CreateProperty(PropertyNames.LabelCategory, out labelCategory, false);
			CreateProperty(PropertyNames.LabelVisibility, out labelVisibility, LabelVisibility.All);
			CreateProperty(PropertyNames.LabelPosition, out labelPosition, LabelPosition.Inside);
			// The default of 5 lies within the 0 to 100 range that the LabelPercentageLimit setter
			// enforces.
			CreateProperty(PropertyNames.LabelPercentageLimit, out labelPercentageLimit, 5);
			// PieSize has no public setter, so outside the assembly it keeps this default or the
			// value loaded from the document.
			CreateProperty(PropertyNames.PieSize, out pieSize, 100.0f);
			// The default of 1 lies within the 0 to 6 range that the LabelPercentageDecimalDigits
			// setter accepts.
			CreateProperty(PropertyNames.LabelPercentageDecimalDigits, out labelPercentageDecimalDigits, 1);
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets the size of the pie.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal float PieSize
		{
			get
			{
				return pieSize.Value;
			}
		}

		/// <summary>
		/// Gets or sets LabelDecimalDigits property.
		/// </summary>
		/// <value>The label decimal digits.</value>
		public int LabelPercentageDecimalDigits
		{
			[ApiVersion("2.0")]
			get
			{
				return labelPercentageDecimalDigits.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				// Values outside 0 to 6 are rejected instead of clamped, unlike the label limit
				// and label count setters.
				Robustness.ValidateArgumentRange("value", 0, 6, value);
				labelPercentageDecimalDigits.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets DisplayLabels property.
		/// </summary>
		/// <value>Whether the sectors should be named in the rendering or not.</value>
		public LabelVisibility LabelVisibility
		{
			[ApiVersion("2.0")]
			get
			{
				return labelVisibility.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				labelVisibility.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets LabelPosition property.
		/// </summary>
		/// <value>Where the labels are placed in the rendering.</value>
		public LabelPosition LabelPosition
		{
			[ApiVersion("2.0")]
			get
			{
				return labelPosition.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				labelPosition.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets DisplayPercentage property.
		/// </summary>
		/// <value>Should percentages be displayed in the labels.</value>
		public bool LabelPercentage
		{
			[ApiVersion("2.0")]
			get
			{
				return labelPercentage.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				labelPercentage.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets LabelPercentageLimit property.
		/// </summary>
		/// <value>The minimum percentage a sector must have to get a label.</value>
		public int LabelPercentageLimit
		{
			[ApiVersion("2.0")]
			get
			{
				return labelPercentageLimit.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentNotNegative("value", value);
				// A negative value throws, and anything above 100 is silently clamped; for
				// example, 150 is stored as 100.
				labelPercentageLimit.Value = value > 100 ? 100 : value;
			}

		}

		/// <summary>
		/// Gets or sets DisplayValue property.
		/// </summary>
		/// <value>Should the numerical value be displayed in the labels.</value>
		public bool LabelValue
		{
			[ApiVersion("2.0")]
			get
			{
				return labelValue.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				labelValue.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets DisplayCategory property.
		/// </summary>
		/// <value>Should the category be displayed in the labels.</value>
		public bool LabelCategory
		{
			[ApiVersion("2.0")]
			get
			{
				return labelCategory.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				labelCategory.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets MaxNumberOfLabels property.
		/// </summary>
		/// <value>The maximum number of labels that should be shown.</value>
		public int MaxNumberOfLabels
		{
			[ApiVersion("2.0")]
			get
			{
				return maxNumberOfLabels.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				Robustness.ValidateArgumentNotNegative("value", value);
				// A negative value throws, and anything above 200 is silently clamped; for
				// example, 500 is stored as 200.
				maxNumberOfLabels.Value = value > 200 ? 200 : value;
			}
		}

		/// <summary>
		/// Gets or sets SortSectorsBySize property.
		/// </summary>
		/// <value>Should the sectors be sorted by displayed size or not.</value>
		public bool SortSectorsBySize
		{
			[ApiVersion("2.0")]
			get
			{
				return sortSectorsBySize.Value;
			}
			[ApiVersion("2.0")]
			set
			{
				sortSectorsBySize.Value = value;
			}
		}

		/// <summary>
		/// The Font used to font the data labels.
		/// </summary>
		[Obsolete("This API will not work on Linux. Please use LabelFontMetadata instead.")]
		public System.Drawing.Font LabelFont
		{
			[ApiVersion("2.0")]
			get
			{
				// Each read converts the stored font again, so the caller gets a new
				// System.Drawing font rather than shared state.
				return LabelFontInternal.ConvertToSystemDrawing();
			}

			[ApiVersion("2.0")]
			set
			{
				// A null value is rejected in LabelFontInternal, which validates its argument
				// before storing it.
				LabelFontInternal = value.ConvertToSfFont();
			}
		}

		/// <summary>
		/// The FontMetadata used to font the data labels.
		/// </summary>
		public FontMetadata LabelFontMetadata
		{
			[ApiVersion("12.5.0")]
			get
			{
				// The font is read through the trellis panel content containment model, so the
				// result may come from an inherited style when no custom label font is set.
				FontInfo fontInfo = this.GetFontInfo(PropertyNames.LabelFont, ContainmentModel.TrellisPanelContent);
				return fontInfo.ToMetadata();
			}

			[ApiVersion("12.5.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// Storing a FontInfo turns the label into a custom font, which replaces any
				// inherited style.
				this.LabelFontInfo = value.ToFontInfo();
			}
		}

		internal SfFont LabelFontInternal
		{
			get
			{
				// The value goes through LabelFontMetadata so the inherited style is used when no
				// custom font is stored.
				return this.LabelFontMetadata.ToFontInfo().ToCachedFont();
			}

			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				this.LabelFontInfo = new FontInfo(value);
			}
		}

		/// <summary>
		/// Represents styling information for a label.
		/// Will be null if Label is not configured to use custom font.
		/// </summary>
		internal FontInfo? LabelFontInfo
		{
			get
			{
				// This returns null when no custom font has been set, and then the label follows
				// the style.
				return GetNullableProperty((FontPropertyName)PropertyNames.LabelFont);
			}
			set
			{
				SetNullableProperty((FontPropertyName)PropertyNames.LabelFont, value);
			}
		}
		#endregion

		#region Serialization
		private PieChartVisualAttributes(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.SortSectorsBySize, out sortSectorsBySize);
			DeserializeProperty(info, context, PropertyNames.MaxNumberOfLabels, out maxNumberOfLabels);
			DeserializeProperty(info, context, PropertyNames.LabelPercentage, out labelPercentage);
			DeserializeProperty(info, context, PropertyNames.LabelValue, out labelValue);
			DeserializeProperty(info, context, PropertyNames.LabelCategory, out labelCategory);
			DeserializeProperty(info, context, PropertyNames.LabelVisibility, out labelVisibility);
			// The label font has no UndoableProperty field and is read by its name alone. Its slot
			// in this sequence matches its slot in GetObjectData.
			DeserializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);
			DeserializeProperty(info, context, PropertyNames.LabelPosition, out labelPosition);
			DeserializeProperty(info, context, PropertyNames.LabelPercentageLimit, out labelPercentageLimit);
			DeserializeProperty(info, context, PropertyNames.PieSize, out pieSize);
			DeserializeProperty(info, context, PropertyNames.LabelPercentageDecimalDigits, out labelPercentageDecimalDigits);
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
		/// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, sortSectorsBySize);
			SerializeProperty(info, context, maxNumberOfLabels);
			SerializeProperty(info, context, labelPercentage);
			SerializeProperty(info, context, labelValue);
			SerializeProperty(info, context, labelCategory);
			SerializeProperty(info, context, labelVisibility);
			// Keep this in the same position as in the deserializing constructor, so both lists
			// stay in step whenever a property is added or removed.
			SerializeProperty(info, context, (FontPropertyName)PropertyNames.LabelFont);
			SerializeProperty(info, context, labelPosition);
			SerializeProperty(info, context, labelPercentageLimit);
			SerializeProperty(info, context, pieSize);
			SerializeProperty(info, context, labelPercentageDecimalDigits);
		}
		#endregion
	}

}
