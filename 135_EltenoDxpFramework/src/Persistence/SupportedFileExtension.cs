using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Framework.Persistence {
	/// <summary>
	/// Describes a supported file extension. Has a description of what kind of file the extension represents
	/// and a list of extensions for that kind of file.
	/// </summary>
	/// <example>
	/// In the following example, we create a supported file extension to represent an mdb file.
	/// Mdb files are Microsoft Access databases. We give this extension the description "Access database".
	/// The list of extensions consist of one single extension, "mdb".
	/// <code>
	/// SupportedFileExtension mdbExtension = new SupportedFileExtension("Access database", new string[] {"mdb"});
	/// </code>
	/// </example>
	[ApiVersion("2.0")]
	[ActionModsApi("2.0", ActionModsApproval.WebPlayerCompatible, ActionModCapability.None, "Serialization/deserialization not applicable in scripts.")]
	public struct SupportedFileExtension {
		/// <summary>
		/// Kept as a delegate so the internal constructor can supply a description that is computed
		/// each time it is read.
		/// </summary>
		private readonly Func<string> getDesc;
		private readonly string[] exts;

		/// <summary>
		/// Gets a description of what kind of file the extension represents
		/// </summary>
		[ApiVersion("2.0")]
		public string Description {
			get {
				return getDesc();
			}
		}
		
		/// <summary>
		/// Gets an array containing all defined extensions for the kind of file specified in the Description property.
		/// </summary>
		[ApiVersion("2.0")]
		public string[] GetExtensions() {
			// Returns the stored array itself, so changes made by a caller change this definition.
			return exts;
		}
		
		/// <summary>
		/// Check if a specific extension is defined in the supported file extension definition.
		/// </summary>
		/// <param name="extension">The extension to check for.</param>
		/// <returns>Returns true if the extension is defined in the file extension definition otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(string extension) {
			Robustness.ValidateArgumentNotNull("extension", extension);			

			bool ok = false;
			
			// Case-insensitive, so "MDB" matches "mdb". The loop keeps going after a match, but
			// the result is the same.
			for (int i = 0;i < GetExtensions().Length;i++) {
				if (extension.Equals(GetExtensions()[i], StringComparison.OrdinalIgnoreCase)) {
					ok = true;
				}
			}
			
			return ok;
		}
		
		/// <summary>
		/// Constructs a supported file extension definition for one kind of file.
		/// </summary>
		/// <param name="description">Description of the file type</param>
		/// <param name="extensions">An array of extensions that apply to this file type</param>
		[ApiVersion("2.0")]
		public SupportedFileExtension(string description, params string[]  extensions): this(()=>description, extensions) {
			Robustness.ValidateArgumentNotNull("description", description);
		}

		internal SupportedFileExtension(Func<string> description, string[] extensions) {
			Robustness.ValidateArgumentNotNull("description", description);
			Robustness.ValidateArgumentNotNull("extensions", extensions);
			
			// An empty array is rejected, so every valid instance has at least one extension.
			if (extensions.Length == 0) {
				throw new ArgumentException(Localization.Format("Array '{0}' is empty.", "extensions"));
			}
			getDesc = description;
			exts = extensions;
		}
		
		/// <summary>
		/// Determines if two supported file extensions are equal, they are equal if their descriptions
		/// and extensions are each equal
		/// </summary>
		/// <param name="obj">Object containing the compared supported file extension</param>
		/// <returns>true if the supported file extensions are equal</returns>
		[ApiVersion("2.0")]
		public override bool Equals(object obj) {
			// A default(SupportedFileExtension) has a null delegate, so Description throws if
			// either side was never constructed.
			if (obj != null && obj is SupportedFileExtension) {
				SupportedFileExtension fileExtension = (SupportedFileExtension)obj;

				return (Description.Equals(fileExtension.Description) && Arrays.AllElementsAreEqual(GetExtensions(), fileExtension.GetExtensions()));
			}
			
			return false;
		}

		/// <summary>
		/// Determines if two file extensions are equal
		/// </summary>
		/// <param name="fileExtension1">The first supported file extension to be compared</param>
		/// <param name="fileExtension2">The second supported file extension to be compared</param>
		/// <returns>True if the file extensions are equal</returns>
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.WebPlayerCompatible, ActionModCapability.None, "V8 does not support operator overriding")]
		public static bool operator ==(SupportedFileExtension fileExtension1, SupportedFileExtension fileExtension2) {
			return fileExtension1.Equals(fileExtension2);
		}
		
		/// <summary>
		/// Determines if two file extensions are not equal
		/// </summary>
		/// <param name="fileExtension1">The first supported file extension to be compared</param>
		/// <param name="fileExtension2">The second supported file extension to be compared</param>
		/// <returns>True if the file extensions are not equal</returns>		
		[ApiVersion("2.0")]
		[ActionModsApi("2.0", ActionModsApproval.WebPlayerCompatible, ActionModCapability.None, "V8 does not support operator overriding")]
		public static bool operator !=(SupportedFileExtension fileExtension1, SupportedFileExtension fileExtension2) {
			return !fileExtension1.Equals(fileExtension2);
		}
		
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			int ret = 23;
			unchecked {
				ret *= 37;
			}
			
			// This part is outside unchecked, so in a project with overflow checking turned on it
			// can throw instead of wrapping.
			ret += Description.GetHashCode();
			ret *= 37;
			// Combines the hashes of the elements, so instances with equal but separate arrays
			// hash the same.
			unchecked {
				foreach (string ext in GetExtensions()) {
					ret = ret * 37 + (ext == null ? 0 : ext.GetHashCode());
				}
			}
			return ret;
		}
	}
}
