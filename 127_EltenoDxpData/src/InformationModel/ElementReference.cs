using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using STSS = Elteno.Dxp.Services.ZalviniaSoapServices;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.InformationModel {
	/// <summary>
	/// A reference to a library entry <see cref="InformationModelElement"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	sealed class ElementReference : ISerializable {
		readonly Guid elementId;
		readonly bool hidden;
		readonly int promptGroup;
		/// <summary>
		/// This initializer is overwritten by every constructor, which always assign a fresh
		/// dictionary.
		/// </summary>
		readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		/// <summary>
		/// Constructs an element reference with the given element id and with default values for the other properties
		/// </summary>
		public ElementReference(Guid elementId) : this(elementId, false) { }

		/// <summary>
		/// Constructs an element reference with the given element id and with default values for the other properties
		/// </summary>
		public ElementReference(Guid elementId, bool hidden) : this(elementId, hidden, 0, new Dictionary<string,string>()) {
		}

		/// <summary>
		/// Constructs an element reference.
		/// </summary>
		public ElementReference(Guid elementId, bool hidden, int promptGroup, IDictionary<string, string> properties) {
			this.elementId = elementId;
			this.hidden = hidden;
			this.promptGroup = promptGroup;

			// Copies the caller's dictionary so later changes to it do not affect this reference.
			// A null argument throws.
			this.properties = new Dictionary<string, string>(properties);
		}

		[DoNotUseOutsideAssembly]
		internal ElementReference(STSS.ElementReference elementReference) {
			elementId = GuidConverter.Convert(elementReference.elementId);
			hidden = elementReference.hidden;
			promptGroup = elementReference.promptGroup;
			properties = new Dictionary<string, string>();
			if (elementReference.properties != null) {
				foreach (STSS.Property property in elementReference.properties) {
					// Add throws on a duplicate key, so server data with repeated property keys
					// fails conversion.
					properties.Add(property.key, property.value);
				}
			}
		}

		/// <summary>
		/// Gets the element id of the referenced element.
		/// </summary>
		public Guid ElementId {
			get { return elementId; }
		}

		/// <summary>
		/// Gets a value indicating whether the referenced element should be hidden from outside users.
		/// </summary>
		public bool IsHidden {
			get { return hidden; }
		}

		/// <summary>
		/// Gets the prompt group in which the referenced element should be displayed.
		/// </summary>
		public int PromptGroup {
			get { return promptGroup; }
		}

		/// <summary>
		/// Gets element reference properties.
		/// </summary>
		public IDictionary<string, string> Properties {
			// Returns the live dictionary, so callers can change properties even though the fields
			// are readonly.
			get { return properties; }
		}

		/// <summary>
		/// Adds the ids of the library dependencies of this element.
		/// </summary>
		/// <param name="dependencies"></param>
		public void AddLibraryDependencies(HashSet<Guid> dependencies) {
			dependencies.Add(elementId);
		}

		/// <summary>
		/// Converts this element to a matching internal element object.
		/// </summary>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal STSS.ElementReference ToInternalElementReference() {
			STSS.ElementReference reference = new STSS.ElementReference();
			reference.elementId = GuidConverter.Convert(elementId);
			reference.hidden = hidden;
			reference.promptGroup = promptGroup;
			// With no properties the SOAP array stays unset rather than empty, which matches what
			// the reading constructor accepts.
			if (properties.Count > 0) {
				reference.properties = new STSS.Property[properties.Count];
				int i = 0;
				foreach (KeyValuePair<string, string> pair in properties) {
					reference.properties[i] = new STSS.Property();
					reference.properties[i].key = pair.Key;
					reference.properties[i].value = pair.Value;
					i++;
				}
			}
			return reference;
		}

		#region ISerializable Members

		/// <summary>
		/// Gets the object data.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("elementId", elementId);
			info.AddValue("hidden", hidden);
			info.AddValue("promptGroup", promptGroup);
			info.AddValue("properties", properties);
		}
		ElementReference(SerializationInfo info, StreamingContext context) {
			LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context);
			// Stored ids pass through the redirector from the streaming context, so a loaded
			// document can point at a relocated library entry.
			elementId = redirector.Redirect((Guid)info.GetValue("elementId", typeof(Guid)));
			hidden = info.GetBoolean("hidden");
			promptGroup = info.GetInt32("promptGroup");
			// The stored dictionary is used as is, not copied, and the cast assumes it was written
			// by GetObjectData.
			properties = (Dictionary<string, string>)info.GetValue("properties", typeof(Dictionary<string, string>));
		}
		#endregion
	}
}
