using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Visuals.Maps {
	/// <summary>
	/// Holds the attributes for displaying the line shapes and features 
	/// </summary>
	[Serializable]
	[PersistenceVersion(14, 0)]
	[ApiVersion("6.5.0")]
	public sealed class LineFeatureVisualAttributes : DocumentNode {
		private readonly UndoableProperty<float> lineWidth;

		internal LineFeatureVisualAttributes() {
			// New nodes start with a line width of 1.
			CreateProperty(PropertyNames.LineWidth, out lineWidth, 1f);
		}

		private LineFeatureVisualAttributes(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// Documents saved before version 14.0 stored the width under "LineWeight", and it is
			// read from there. That value is not range-checked, so it can fall outside 0–6.
			if (GetPersistedVersion(info, context, typeof(LineFeatureVisualAttributes)).IsLessThan(14, 0)) {
#pragma warning disable 612, 618
				CreateProperty(PropertyNames.LineWidth, out lineWidth, info.GetSingle("LineWeight"));
#pragma warning restore 612, 618
			} else {
				// From version 14.0 the property is read under its own name.
				DeserializeProperty(info, context, PropertyNames.LineWidth, out lineWidth);
			}
		}

		/// <summary>
		/// The width of the lines in the map chart (including bounds of shapes, requestable features and lines).
		/// </summary>
		/// <remarks>
		/// 
		/// <para>
		/// Permitted values are 0-6.
		/// </para>
		/// 
		/// </remarks>
		[ApiVersion("6.5.0")]
		public float LineWidth {
			get {
				return lineWidth.Value;
			}
			set {
				// Values outside 0 to 6 are rejected; the ends themselves are allowed.
				Robustness.ValidateArgumentRange("value", 0d,
					6d, value);
				lineWidth.Value = value;
			}
		}

		[DoNotUseOutsideAssembly]
		internal void InitializeFromPre65(LineFeatureVisualAttributes other) {
			lineWidth.Value = other.lineWidth.Value;
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, lineWidth);
		}

		/// <summary>
		/// Specifies the available properties on the <see cref="LineFeatureVisualAttributes"/> class.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Specifies the <see cref="LineFeatureVisualAttributes.LineWidth"/> property.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName LineWidth = CreatePropertyName("LineWidth");
		}
	}
}
