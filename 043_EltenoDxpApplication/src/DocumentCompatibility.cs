using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Document compatibility document node. Exists once for a single document.
	/// </summary>
	/// 
	[Serializable]
	[PersistenceVersion(51, 0)]
	[PersistenceCompatibilityTypeAdded(44, 0)]
	[PersistenceCompatibilityFieldAdded(51, 0, "UseLegacySerialDataLoading", typeof(bool))]
	[ApiVersion("10.8.0")]
	public class DocumentCompatibility : DocumentNode, IDocumentCompatibility
	{

		private readonly UndoableProperty<bool> useLegacyLimitByMarkingBehavior;
		private readonly UndoableProperty<bool> useLegacySerialDataLoading;

        /// <summary>
        /// Initializes an instance of the <see cref="DocumentCompatibility" /> class.
        /// </summary>
        /// <param name="initialValue">Determines the initial value of the legacy limit-by-marking behavior toggle.</param>
        internal DocumentCompatibility(bool initialValue = false)
		{
			// Both properties must be created before the node is used, because the getters and
			// setters dereference these fields.
			CreateProperty(PropertyNames.UseLegacyLimitByMarkingBehavior, out useLegacyLimitByMarkingBehavior, initialValue);
            CreateProperty(PropertyNames.UseLegacySerialDataLoading, out useLegacySerialDataLoading, false);
		}

		/// <summary>
		/// Documents persisted below version 51 have no UseLegacySerialDataLoading entry, so that
		/// field is created with its default instead of being read.
		/// </summary>
		private DocumentCompatibility(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.UseLegacyLimitByMarkingBehavior, out useLegacyLimitByMarkingBehavior);
			// Checking the persisted version keeps older files loadable; deserializing a field
			// that was never written would fail.
			if (base.GetPersistedVersion(info, context, typeof(DocumentCompatibility)).IsLessThan(51, 0))
			{
				CreateProperty(PropertyNames.UseLegacySerialDataLoading, out useLegacySerialDataLoading, false);
			}
			else
			{
                // Version 51 and later always wrote this field, so it can be read directly.
                DeserializeProperty(info, context, PropertyNames.UseLegacySerialDataLoading, out useLegacySerialDataLoading);
			}
		}

		/// <summary>
		/// Gets or sets whether document uses legacy (10.0 and lower) way of applying limit by marking.
		/// 
		/// Default value is false.
		/// </summary>
		public bool UseLegacyLimitByMarkingBehavior
		{
			[ApiVersion("10.8.0")]
			get { return useLegacyLimitByMarkingBehavior.Value; }
			[ApiVersion("10.8.0")]
			set { useLegacyLimitByMarkingBehavior.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether legacy limit-by-marking should be used.
		/// This is maintained for backwards compatibility of viewers targeting Elteno 10.7 or prior.
		/// </summary>
		bool IDocumentCompatibility.UseLegacyLimitByMarkingBehavior { get { return this.UseLegacyLimitByMarkingBehavior; } }

		/// <summary>
		/// Gets or sets whether this document should use legacy serial data loading. Setting it to false allows for using jobs API instead of waiting with
		/// all requests until all data has finished loading.
		/// 
		/// Default value is false.
		/// </summary>
		public bool UseLegacySerialDataLoading
		{
			[ApiVersion("11.4.0")]
			get { return this.useLegacySerialDataLoading.Value; }
			[ApiVersion("11.4.0")]
			set { this.useLegacySerialDataLoading.Value = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this document should use legacy serial data loading. Setting it to false allows for using jobs API instead of waiting
        /// with all requests until all data has finished loading.
		/// </summary>
		bool IDocumentCompatibility.UseLegacySerialDataLoading { get { return this.UseLegacySerialDataLoading; } }

		/// <summary>
		/// Method called if the CLEverable is forced to serialize. Adds custom data before the CLEverable is serialized.
		/// </summary>
		/// <param name="info">Information about custom data.</param>
		/// <param name="context">Current context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data must be written first so the base deserialization constructor finds
			// it.
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.useLegacyLimitByMarkingBehavior);
			// When saving for a reader older than version 51, the field is left out so that reader
			// does not meet an unknown entry; the value is then lost and reads back as false.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(51,0))
			{
				this.SerializeProperty(info, context, this.useLegacySerialDataLoading);
	        }
		}

		/// <summary>
		/// Member definitions for the DocumentCompatibility class.
		/// </summary>
		[ApiVersion("10.8.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Boolean Property Name. Specifies whether the document uses legacy (10.0 and lower) way of applying limit by marking.
			/// </summary>
			/// 
			[ApiVersion("10.8.0")]
			public static readonly PropertyName UseLegacyLimitByMarkingBehavior = CreatePropertyName("UseLegacyLimitByMarkingBehavior");

			/// <summary>
			/// Boolean Property Name. Specifies whether the document uses legacy (pre-11.4) way of loading trends with getSerialData.
			/// </summary>
			/// 
			[ApiVersion("11.4.0")]
			public static readonly PropertyName UseLegacySerialDataLoading = CreatePropertyName("UseLegacySerialDataLoading");

		}
	}
}
