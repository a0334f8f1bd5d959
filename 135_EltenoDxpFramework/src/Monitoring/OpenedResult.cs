using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Unknown is 0 and so is the default. Later members follow declaration order.
	/// </summary>
	enum OpenedResult
	{
		/// <summary>
		/// The result is unkown.
		/// </summary>
		[EnumMember(Value = "Unknown")]
		Unknown = 0,
		/// <summary>
		/// The opening resulted in a failure.
		/// </summary>
		[EnumMember(Value = "Failure")]
		Failure,
		/// <summary>
		/// The document was completely loaded from the Library.
		/// </summary>
		[EnumMember(Value = "Load")]
		Load,
		/// <summary>
		/// The document was updated from the Library.
		/// </summary>
		[EnumMember(Value = "Update")]
		Update,
		/// <summary>
		/// It turns out there was no change to the document.
		/// </summary>
		[EnumMember(Value = "NoChange")]
		NoChange,
		/// <summary>
		/// The user canceled the opening, or there was time out.
		/// </summary>
		[EnumMember(Value = "Canceled")]
		Canceled
	}
}
