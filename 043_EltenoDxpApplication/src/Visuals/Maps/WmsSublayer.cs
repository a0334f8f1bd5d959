using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.Maps
{

    /// <summary>
    /// Represents a layer in an WMS web map source object.
    /// </summary>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(14, 0)]
	public sealed class WmsSublayer : DocumentNode
	{
		private readonly UndoableProperty<string> name;
		private readonly UndoableProperty<string> styleName;

		/// <summary>
		/// Creates a new WmsSublayer Instance.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal WmsSublayer()
		{
			// Both properties start as empty strings rather than null, so a fresh sublayer reads
			// "" until set.
			CreateProperty(PropertyNames.Name, out name, string.Empty);
			CreateProperty(PropertyNames.StyleName, out styleName, string.Empty);
		}

		private WmsSublayer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Property names must match those written in GetObjectData, or saved documents will
			// not read back.
			DeserializeProperty(info, context, PropertyNames.Name, out name);
			DeserializeProperty(info, context, PropertyNames.StyleName, out styleName);
		}
		
		/// <summary>
		/// The name of this WmsSublayer.
		/// </summary>
		public string Name
		{
			[ApiVersion("6.5.0")]
			get { return name.Value; }
			[ApiVersion("6.5.0")]
			set { name.Value = value; }
		}

        /// <summary>
        /// The styleName of this WmsSublayer.
        /// </summary>
        public string StyleName {
            [ApiVersion("6.5.0")]
            get { return styleName.Value; }
            [ApiVersion("6.5.0")]
            set { styleName.Value = value; }
        }

        /// <summary>
        /// The base data is written first, then the properties in the same order the deserializing
        /// constructor reads them.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, name);
			SerializeProperty(info, context, styleName);
		}

		#region Property names

		/// <summary>
		/// Lists the names of the properties in the WmsSublayer class.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of this WmsSublayer.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName Name = CreatePropertyName("Name");

            /// <summary>
            /// The styleName of this WmsSublayer.
            /// </summary>
            [ApiVersion("6.5.0")]
            public static readonly PropertyName StyleName = CreatePropertyName("StyleName");
		}

		#endregion
	}
}
