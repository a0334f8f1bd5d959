using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	/// <summary>
	/// Settings for renderer for geometries.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	[ApiVersion("3.3.0")]
	public sealed class GeometryRendererSettings : ValueRendererSettings
	{
		private readonly UndoableProperty<Color> shapeColor;
		private readonly UndoableProperty<Color> borderColor;
		private readonly UndoableProperty<int> borderWidth;

		internal GeometryRendererSettings()
		{
			// The defaults here must stay equal to the legacy defaults in the deserialization
			// constructor, or old and new documents will render differently.
			CreateProperty(PropertyNames.ShapeColor, out shapeColor, Color.FromArgb(70, 130, 184));
			CreateProperty(PropertyNames.BorderColor, out borderColor, Color.White);
			CreateProperty(PropertyNames.BorderWidth, out borderWidth, 0);
		}

		private GeometryRendererSettings(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			var version = GetPersistedVersion(info, context, typeof(GeometryRendererSettings));

			// Documents persisted before version 6 carry none of these properties, so defaults are
			// created instead of read.
			if (version.MajorVersion < 6)
			{
				CreateProperty(PropertyNames.ShapeColor, out shapeColor, Color.FromArgb(70, 130, 184));
				CreateProperty(PropertyNames.BorderColor, out borderColor, Color.White);
				// Default to no outline
				CreateProperty(PropertyNames.BorderWidth, out borderWidth, 0);
				return;
			}

			// Persisted version 6
			DeserializeProperty(info, context, PropertyNames.ShapeColor, out shapeColor);
			// The read order need not match the write order because properties are looked up by
			// name.
			DeserializeProperty(info, context, PropertyNames.BorderColor, out borderColor);
			DeserializeProperty(info, context, PropertyNames.BorderWidth, out borderWidth);
		}

		/// <summary>
		/// Gets or sets the shape color. The default value is RGB(70, 130, 184).
		/// </summary>
		public Color ShapeColor
		{
			[ApiVersion("3.3.0")]
			get
			{
				return shapeColor.Value; 
			}
			[ApiVersion("3.3.0")]
			set
			{
				shapeColor.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the border color. The default value is White.
		/// </summary>
		public Color BorderColor
		{
			[ApiVersion("3.3.0")]
			get
			{
				return borderColor.Value;
			}
			[ApiVersion("3.3.0")]
			set
			{
				borderColor.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets the border width in pixels. The allowed range is 0 to 10. The default value is 0.
		/// </summary>
		public int BorderWidth
		{
			[ApiVersion("3.3.0")]
			get
			{
				return borderWidth.Value;
			}
			[ApiVersion("3.3.0")]
			set
			{
				// Values outside 0 to 10 throw here, so deserialized values skip this check.
				Robustness.ValidateArgumentRange("value", 0, 10, value);
				borderWidth.Value = value;
			}
		}

		internal override bool GeneratesImages
		{
			get { return true; }
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, shapeColor);
			SerializeProperty(info, context, borderColor);
			SerializeProperty(info, context, borderWidth);
		}

		protected override Elteno.Dxp.Framework.DocumentModel.Trigger GetRenderTriggerCore()
		{
			// Changing any of these three properties triggers a re-render.
			return Elteno.Dxp.Framework.DocumentModel.Trigger.CreatePropertyTrigger(this, new[] { PropertyNames.ShapeColor, PropertyNames.BorderColor, PropertyNames.BorderWidth });
		}

		/// <summary>
		/// Provides a name collection for the <see cref="GeometryRendererSettings"/> class's property names.
		/// </summary>
		[ApiVersion("3.3.0")]
		public new abstract class PropertyNames : ValueRendererSettings.PropertyNames
		{
			/// <summary>
			/// The name of the <see cref="GeometryRendererSettings.ShapeColor"/> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName ShapeColor = DocumentNode.PropertyNames.CreatePropertyName("ShapeColor");

			/// <summary>
			/// The name of the <see cref="GeometryRendererSettings.BorderColor"/> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName BorderColor = DocumentNode.PropertyNames.CreatePropertyName("BorderColor");

			/// <summary>
			/// The name of the <see cref="GeometryRendererSettings.BorderWidth"/> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName BorderWidth = DocumentNode.PropertyNames.CreatePropertyName("BorderWidth");
		}
	}
}
