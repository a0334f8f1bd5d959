/*
 * String names of the elements and attributes in the XML persistence format, shared by the code
 * that writes and reads it. Because they are const, their values are compiled into each caller.
 * Changing a value changes what is written and stops existing files from matching.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence.Xml {
	[DoNotUseOutsideAssembly]
	class XmlTags {
		/// <summary>
		/// Every value here equals its constant's name without the Element or Attribute suffix, and
		/// the suffix tells whether the name is used as an element or an attribute.
		/// </summary>
		public const string RootElement = "Root";
		public const string SchemaVersionAttribute = "SchemaVersion";
		/// <summary>
		/// From here through EnumElement, each name marks one kind of serialized value, and most
		/// match a built-in value type.
		/// </summary>
		public const string ObjectElement = "Object";
		public const string ArrayElement = "Array";
		public const string MultiDimensionalArrayElement = "MultiDimensionalArray";
		public const string StringElement = "String";
		public const string StructElement = "Struct";
		public const string TypeObjectElement = "TypeObject";
		public const string ObjectRefElement = "ObjectRef";
		public const string NullableNullElement = "NullableNull";
		public const string BoolElement = "Bool";
		public const string ByteElement = "Byte";
		public const string IntElement = "Int";
		public const string ShortElement = "Short";
		public const string LongElement = "Long";
		public const string FloatElement = "Float";
		public const string DoubleElement = "Double";
		public const string SByteElement = "SByte";
		public const string UShortElement = "UShort";
		public const string UIntElement = "UInt";
		public const string ULongElement = "ULong";
		public const string TimeSpanElement = "TimeSpan";
		public const string DateTimeElement = "DateTime";
		public const string CharElement = "Char";
		public const string DecimalElement = "Decimal";
		public const string EnumElement = "Enum";
		public const string FieldElement = "Field";
		public const string NameAttribute = "Name";
		public const string TypeElement = "Type";
		public const string FieldsElement = "Fields";
		/// <summary>
		/// EmbeddedResource.Parse also compares attribute LocalName against this value, so it
		/// governs the embedded-resource manifest too. That comparison uses == on strings, which is
		/// ordinal and case-sensitive.
		/// </summary>
		public const string IdAttribute = "Id";
		public const string ValueAttribute = "Value";
		public const string TypeNameAttribute = "TypeName";
		public const string IsInternedAttribute = "IsInterned";
		public const string IsEmptyAttribute = "IsEmpty";
		public const string ElementsElement = "Elements";
		/// <summary>
		/// LowerBound, Length and Index are attribute names, and the neighbouring Dimension names
		/// are elements.
		/// </summary>
		public const string LowerBoundAttribute = "LowerBound";
		public const string LengthAttribute = "Length";
		public const string DimensionElement = "Dimension";
		public const string IndexAttribute = "Index";
		public const string IndexedElementElement = "IndexedElement";
		public const string DimensionsElement = "Dimensions";
		public const string TypeRefElement = "TypeRef";
		public const string InterfaceElement = "Interface";
		/// <summary>
		/// Major and Minor are attribute names placed beside the PersistenceVersion element name.
		/// </summary>
		public const string MajorAttribute = "Major";
		public const string MinorAttribute = "Minor";
		public const string PersistenceVersionElement = "PersistenceVersion";
		public const string ExtensionElement = "Extension";
		public const string ExtensionBaseElement = "ExtensionBase";
		public const string BaseTypeElement = "BaseType";
		public const string ImplementsElement = "Implements";
		public const string NonSystemTypeInfoElement = "NonSystemTypeInfo";
		public const string GenericTypeInfoElement = "GenericTypeInfo";
		public const string AssemblyNameAttribute = "AssemblyName";
		public const string FullTypeNameAttribute = "FullTypeName";
		public const string GenericArgumentElement = "GenericArgument";
		public const string GenericTypeDefinitionElement = "GenericTypeDefinition";
		public const string GenericArgumentsElement = "GenericArguments";
	}
}
