using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Services;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Document properties document node. Exists once for a single document.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class DocumentProperties : DocumentNode, IEnumerable<DataProperty>
	{
	    [DoNotUseOutsideAssembly]
        internal DocumentProperties() {
            // Both constructors must register the relays, because deserialization does not run the
            // internal constructor.
            CreateEventRelays();
        }

		private DocumentProperties(SerializationInfo info, StreamingContext context)
			: base(info, context)
	    {
            CreateEventRelays();
        }

		/// <summary>
		/// Property holding the keywords that are used to document the document.
		/// </summary>
	    public IList<string> Keywords
	    {
	        [ApiVersion("3.1.0")]
	        get { return (IList<string>) GetPropertyValue("Keywords"); }
	        [ApiVersion("3.1.0")]
	        set { SetPropertyValue("Keywords", value); }
	    }

        /// <summary>
        /// Property holding a description what the document do and contains.
        /// </summary>
	    public string Description
	    {
	        [ApiVersion("3.1.0")]
            get { return (string) GetPropertyValue("Description"); }
	        [ApiVersion("3.1.0")]
            set { SetPropertyValue("Description", value); }
	    }

		/// <summary>
		/// Property specifying if web player users are allowed to resume the analysis after fetching the component/-s from the web player.
		/// </summary>
		public bool AllowWebPlayerResume
		{
			[ApiVersion("3.1.0")]
			get
			{
				bool value;
				// A missing or unparsable value reads as false, never as an exception.
				return bool.TryParse((string) GetPropertyValue("AllowWebPlayerResume"), out value) && value;
			}
			[ApiVersion("3.1.0")]
			set
			{
				if (value)
				{
					// The value is stored as the text "True" or "False" so the getter can parse it
					// back with bool.TryParse.
					SetPropertyValue("AllowWebPlayerResume", "True");
				}
				else
				{
					SetPropertyValue("AllowWebPlayerResume", "False");
				}
			}
		}

		/// <summary>
		/// Indexer for properties by name.
		/// </summary>
		public object this[string propertyName]
	    {
	        [ApiVersion("3.1.0")]
            get { return GetPropertyValue(propertyName); }
	        [ApiVersion("3.1.0")]
            set { SetPropertyValue(propertyName, value); }
	    }

		/// <summary>
		/// Method called if the CLEverable is forced to serialize. Adds custom data before the CLEverable is serialized.
		/// </summary>
		/// <param name="info">Information about custom data.</param>
		/// <param name="context">Current context.</param>
	    protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
            // No fields are serialized here; the values live in the data property registry.
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Each trigger ties changes to a registry property's Value to the matching property name
        /// on this node, so listeners are notified when that value changes.
        /// </summary>
        private static readonly StatelessDependencyDeclarer KeywordsTrigger = KeywordsTrigger_;
        private static Trigger KeywordsTrigger_(DocumentNode documentNode)
        {
            return Trigger.CreatePropertyTrigger((documentNode as DocumentProperties).GetDataProperty("Keywords"), DataProperty.PropertyNames.Value);
        }

        private static readonly StatelessDependencyDeclarer DescriptionTrigger = DescriptionTrigger_;
        private static Trigger DescriptionTrigger_(DocumentNode documentNode)
        {
            return Trigger.CreatePropertyTrigger((documentNode as DocumentProperties).GetDataProperty("Description"), DataProperty.PropertyNames.Value);
        }

		private static readonly StatelessDependencyDeclarer AllowWebPlayerResumeTrigger = AllowWebPlayerResumeTrigger_;
		private static Trigger AllowWebPlayerResumeTrigger_(DocumentNode documentNode)
		{
			return Trigger.CreatePropertyTrigger((documentNode as DocumentProperties).GetDataProperty("AllowWebPlayerResume"), DataProperty.PropertyNames.Value);
		}

        void CreateEventRelays() {
            CreateEventRelay(PropertyNames.Keywords, KeywordsTrigger);
            CreateEventRelay(PropertyNames.Description, DescriptionTrigger);
			CreateEventRelay(PropertyNames.AllowWebPlayerResume, AllowWebPlayerResumeTrigger);
        }

        private DataPropertyRegistry GetDataPropertyRegistry()
        {
            // This needs a context with a DataManager service; the node cannot be used before it
            // is attached.
            return Context.GetService<DataManager>().Properties;
        }

	    private DataProperty GetDataProperty(string propertyName)
        {
            return GetDataPropertyRegistry().GetProperty(DataPropertyClass.Document, propertyName);
        }

	    private void SetPropertyValue(string propertyName, object value) {
	        GetDataProperty(propertyName).Value = value;
	    }

	    private object GetPropertyValue(string propertyName) {
	        return GetDataProperty(propertyName).Value;
	    }

		/// <summary>
		/// Member definitions for the DocumentProperties class.
		/// </summary>
		[ApiVersion("3.1.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Property holding a description what the document do and contains.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Description = CreatePropertyName("Description");
			/// <summary>
			/// Property holding the keywords that are used to document the document.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName Keywords = CreatePropertyName("Keywords");
			/// <summary>
			/// Property specifying if web player users is allowed to resume the analysis after fetching the component/-s from the web player.
			/// </summary>
			[ApiVersion("3.1.0")]
			public static readonly PropertyName AllowWebPlayerResume = CreatePropertyName("AllowWebPlayerResume");
		}

		/// <summary>
		/// A class containing string definitions of document property names with default values.
		/// </summary>
		[ApiVersion("3.1.0")]
		public static class DefaultProperties
		{
			/// <summary>
			/// A string definition of a software property name.
			/// </summary>
			[ApiVersion("3.1.0")]
			public const string Description = "Description";

			/// <summary>
			/// A string definition of a software property name.
			/// </summary>
			[ApiVersion("3.1.0")]
			public const string Keywords = "Keywords";

			/// <summary>
			/// A string definition of a software property name.
			/// </summary>
			[ApiVersion("3.1.0")]
			public const string AllowWebPlayerResume = "AllowWebPlayerResume";
		}

        /// <summary>
        /// Generic Enumerator
        /// </summary>
        /// <returns>Enumerator with all document properties.</returns>
		[ApiVersion("11.4.0")]
		public IEnumerator<DataProperty> GetEnumerator() {
			// Enumerates every document-class property in the registry, not just the three named
			// ones.
			return GetDataPropertyRegistry().GetProperties(DataPropertyClass.Document).GetEnumerator();
		}

		[ApiVersion("11.4.0")]
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
