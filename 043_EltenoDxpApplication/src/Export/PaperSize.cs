using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export
{
	/// <summary>
	/// Specifies the size of a printed page.
	/// </summary>
	[ApiVersion("3.2.0")]
	[DataContract]
	[PersistenceVersion(33, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	public enum PaperSize
	{
		/// <summary>
		/// A4 with width 210 mm and height 297 mm.
		/// </summary>
		[ApiVersion("3.2.0")]
		[EnumMember]
		A4,

		/// <summary>
		/// US letter with width 216 mm (8 1/2 inches, 612 points) and height 279 mm (11 inches, 792 points).
		/// </summary>
		[ApiVersion("3.2.0")]
		[EnumMember]
		Letter,

		/// <summary>
		/// A0 with width 841 mm (33.11 inches, 2383.94 points) and height 1189 mm (46.81 inches, 3370.39 points). 
		/// </summary>
		[ApiVersion("4.5.0")]
		[EnumMember]
		A0,

		/// <summary>
		/// A1 with width 594 mm (23.39 inches, 1683.78 points) and height 840 mm (33.07 inches, 2381.10 points). 
		/// </summary>
		[ApiVersion("4.5.0")]
		[EnumMember]
		A1,

		/// <summary>
		/// A2 with width 420 mm (16.54 inches, 1190.55 points) and height 594 mm (23.39 inches, 1683.78 points). 
		/// </summary>
		[ApiVersion("4.5.0")]
		[EnumMember]
		A2,

		/// <summary>
		/// A3 with width 297 mm (11.69 inches, 841.89 points) and height 420 mm (16.54 inches, 1190.55 points).
		/// </summary>
		[ApiVersion("4.5.0")]
		[EnumMember]
		A3,

		/// <summary>
		/// A5 with width 148 mm (5.83 inches, 419.53 points) and height 210 mm (8.27 inches, 595.28 points).
		/// </summary>
		[ApiVersion("4.5.0")]
		[EnumMember]
		A5,

		/// <summary>
		/// US legal with width 216 mm (8 1/2 inches, 612 points) and height 356 mm (14 inches, 1008 points).
		/// </summary>
		[ApiVersion("7.10.0")]
		[EnumMember]
		Legal,
		[EnumMember]
		Executive
	}
}
