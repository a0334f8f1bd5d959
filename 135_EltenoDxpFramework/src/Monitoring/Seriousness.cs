using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Lower numbers are more serious, from Panic at 0 to Ok at 4. Comparisons of severity must
	/// treat smaller as worse.
	/// </summary>
	enum Seriousness : int
	{
		/// <summary>
		/// Something very unexpected happened in Elteno Server, the server is considered unstable or lost all protection mechanisms for data coherency.
		/// The Elteno server instance is likely no longer running.
		/// Sample use cases: memory corruption.
		/// </summary>
		[EnumMember(Value = "Panic")]
		Panic = 0,
		/// <summary>
		/// Something seriously wrong happened in Elteno Server, the server is considered partially unstable, but some protection mechanism for data coherency remains.
		/// Sample use cases: out of file descriptors, Large memory allocation, file corrupt, analysis corrupt.
		/// </summary>
		[EnumMember(Value = "Critical")]
		Critical = 1,
		/// <summary>
		/// Something somewhat wrong happened in Elteno Server, the server is considered partially stable.
		/// Sample use cases: local library folder does not exist, metadata property that cannot be interpreted, library ACL removed and updated failed, invalid document url.
		/// </summary>
		[EnumMember(Value = "Warning")]
		Warning = 2,
		/// <summary>
		/// Some notable operation was performed in Elteno Server. The operation and action performed is considered normal and informative.
		/// Sample use cases: document was opened, publish was run, schedule was run, parse file error error.
		/// </summary>
		[EnumMember(Value = "Info")]
		Info = 3,
		/// <summary>
		/// The operation performed succeded after retrying too many times.
		/// Sample use cases: fail to acquire license token, fail to get license list, fail to open document.
		/// </summary>
		[EnumMember(Value = "Ok")]
		Ok = 4
	}
}
