/*
 * Mirrors records exchanged with native code as sequential, Unicode struct layouts, so the interop
 * marshaller can copy them field by field into managed values. Field order and types fix the
 * native byte layout, so reordering or resizing any field shifts every later offset. LPWStr fields
 * become managed strings copied from wide-character pointers, and I1 booleans occupy one byte.
 * IntPtr fields are copied as raw addresses whose memory the marshaller does not read.
 */
using System;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
	#region Public Structs

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct BapiErrorInformation
	{
		#region Public Fields

		/// <summary>
		/// I1 marshals the flag as a single byte instead of the four-byte Win32 BOOL default, so in
		/// a 64-bit process the following string pointer starts at offset 8 after seven padding
		/// bytes.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public bool IsAbort;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string FunctionName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string BapiMessageClass;

		public int BapiMessageNumber;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Message;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string AppLogNumber;

		public int AppLogMessageNumber;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string MessageVariable1;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string MessageVariable2;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string MessageVariable3;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string MessageVariable4;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string ParameterName;

		public int Row;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string FieldName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string System;

		#endregion Public Fields
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct CubeInfoMetadata
	{
		#region Public Fields

		[MarshalAs(UnmanagedType.LPWStr)]
		public string CatalogName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string CubeName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string CubeType;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string CreatedTime;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string SchemaModificationTime;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string SchemaModificationUser;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string DataModificationTime;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string DataModificationUser;

		#endregion Public Fields
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct CubeMetadata
	{
		#region Public Fields

		[MarshalAs(UnmanagedType.I1)]
		public bool IsSapBwDimensionsIncluded;

		[MarshalAs(UnmanagedType.I1)]
		public bool IsTimeDependent;

		public IntPtr CubeInfo;

		/// <summary>
		/// Count fields sit before the pointer fields of the same name, and both are copied as
		/// plain numbers, so reading the records behind each pointer is left to the caller.
		/// </summary>
		public int KeyFiguresCount;

		public IntPtr KeyFigures;

		public int DimensionsCount;

		public IntPtr Dimensions;

		public int HierarchiesCount;

		public IntPtr Hierarchies;

		public int LevelsCount;

		public IntPtr Levels;

		public int VariablesCount;

		public IntPtr Variables;

		public int DimensionPropertiesCount;

		public IntPtr DimensionProperties;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string CacheData;

		#endregion Public Fields
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct DimensionMetadata
	{
		#region Public Fields

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string UniqueName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Caption;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		public long OrdinalNumber;

		public short DimensionType;

		/// <summary>
		/// Worked layout in a 64-bit process: four string pointers fill bytes 0 to 31,
		/// OrdinalNumber fills 32 to 39 and DimensionType fills 40 to 41. Six padding bytes then
		/// put Cardinality at offset 48.
		/// </summary>
		public long Cardinality;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string DefaultHierarchy;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string SapBwDimensionName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string SapBwDimensionInfoObjectName;

		#endregion Public Fields
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct DimensionPropertyMetadata
	{
		#region Public Fields

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Caption;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string DataType;

		public long MaxLength;

		public long MaxOctetLength;

		/// <summary>
		/// In a 64-bit process NumericPrecision and NumericScale fill bytes 48 to 51 after four
		/// pointers and two longs, so OwnerLevel starts at 56 after four padding bytes.
		/// </summary>
		public UInt16 NumericPrecision;

		public short NumericScale;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string OwnerLevel;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string OwnerHierarchy;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string OwnerDimension;

		#endregion Public Fields
	}

	/// <summary>
	/// Without a StructLayout attribute a C# struct is still sequential, so these two raw pointers
	/// sit back to back, and neither is dereferenced here.
	/// </summary>
	internal struct ErrorInformation
	{
		#region Public Fields

		public IntPtr RfcErrorInformation;

		public IntPtr BapiErrorInformation;

		#endregion Public Fields
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct HierarchyMetadata
	{
		#region Public Fields

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string UniqueName;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Caption;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		/// <summary>
		/// As in DimensionMetadata, padding follows the two-byte DimensionType so that the
		/// eight-byte Cardinality stays aligned.
		/// </summary>
		public short DimensionType;

		public long Cardinality;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string DefaultMember;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string AllMember;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string OwnerDimension;

		#endregion Public Fields
	}

	#endregion Public Structs
}
