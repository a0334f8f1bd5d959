using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using STSS = Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel {
	/// <summary>
	/// An element representing the open top node in a folder tree
	/// </summary>
	sealed class FolderElement : InformationModelElement {
		/// <summary>
		/// Constructs a public library data element.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal FolderElement(STSS.Folder folder)
			: base(folder) {
		}

		/// <summary>
		/// Builds a folder from local values; it carries no state beyond the base element.
		/// </summary>
		internal FolderElement(Guid id, string name, string description, IDictionary<string, string> properties, Guid parentId) : base(id, name, description, properties, parentId) {
		}

		[DoNotUseOutsideAssembly]
		internal override STSS.IMElement ToInternalElement() {
			STSS.Folder folder = new STSS.Folder();
			// A folder needs only the shared element fields, so nothing else is set on the SOAP
			// object.
			ToInternalElement(folder);
			return folder;
		}

		/// <summary>
		/// The element type of this library data element.
		/// </summary>
		public override ElementType ElementType {
			get { return Elteno.Dxp.Data.InformationModel.ElementType.Folder; }
		}
	}
}
