using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.LibraryXmlSerialization {
	/// <summary>
	/// Interface that needs to be implemented to be serializable into Library XML.
	/// </summary>
	internal interface ILibraryXmlSerializable
	{
		/// <summary>
		/// Gets the name of the type that will be serialized in Library XML.
		/// </summary>
		string TypeName { get; }

		/// <summary>
		/// Serializes the object into Library XML.
		/// </summary>
		/// <param name="nodeToSerializeTo">The node that the object is to be serialized into.</param>
		void Serialize(LibraryXmlSerializationElement nodeToSerializeTo);
	}
}
