/*
 * Builds the text signatures of engine methods in the form "[name$type]{ResultType}{flag}", where
 * the bracketed part names the method, optionally suffixed with a "$" and the argument type's
 * Name, the first braces hold the result type and the second hold True, False or nothing. Doubled
 * braces in the format strings are escapes that produce single braces. Methods without a type
 * argument return fixed strings.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal static class CxxMethodNames {
		public static string Min(DataType valueType) {
			// For a type whose Name is Real this gives "[Min]{Real}{True}": Min and Max return the
			// argument type itself, with no "$" suffix in the bracket.
			return Localization.FormatInvariant("[{0}]{{{1}}}{{True}}", "Min", valueType.Name);
		}

		public static string Max(DataType valueType) {
			return Localization.FormatInvariant("[{0}]{{{1}}}{{True}}", "Max", valueType.Name);
		}

		public static string UniqueCount(DataType valueType) {
			// For a type whose Name is String this gives "[UniqueCount$String]{Integer}{True}";
			// Count and the distinct-count methods follow the same name-dollar-type pattern.
			return Localization.FormatInvariant("[{0}${1}]{{Integer}}{{True}}", "UniqueCount", valueType.Name);
		}

		public static string AllValuesUnique(DataType valueType) {
			return Localization.FormatInvariant("[AllValuesUnique${0}]{{Boolean}}{{True}}", valueType.Name);
		}

		public static string RowCount() {
			// Unlike Count, the row count carries no type suffix: "[Count]{Integer}{True}".
			return Localization.FormatInvariant("[{0}]{{Integer}}{{True}}", "Count");
		}

		public static string Count(DataType valueType) {
			return Localization.FormatInvariant("[{0}${1}]{{Integer}}{{True}}", "Count", valueType.Name);
		}

		public static string LessThanOrEqual(DataType valueType) {
			// All five comparison signatures share one shape, a symbol plus type suffix with a
			// Boolean result and False flag, e.g. "[<=$Integer]{Boolean}{False}".
			return Localization.FormatInvariant("[<=${0}]{{Boolean}}{{False}}", valueType.Name);
		}

		public static string LessThan(DataType valueType) {
			return Localization.FormatInvariant("[<${0}]{{Boolean}}{{False}}", valueType.Name);
		}

		public static string GreaterThanOrEqual(DataType valueType) {
			return Localization.FormatInvariant("[>=${0}]{{Boolean}}{{False}}", valueType.Name);
		}

		public static string GreaterThan(DataType valueType) {
			return Localization.FormatInvariant("[>${0}]{{Boolean}}{{False}}", valueType.Name);
		}

		public static string Equal(DataType valueType) {
			return Localization.FormatInvariant("[=${0}]{{Boolean}}{{False}}", valueType.Name);
		}

		/// <summary>
		/// Or, And, NumericValue, BaseRowId and RowId are written without brackets around the name.
		/// </summary>
		public static string Or() {
			return "Or{Boolean}{False}";
		}

		public static string And() {
			return "And{Boolean}{False}";
		}

		public static string NumericValue() {
			return "NumericValue{Real}{False}";
		}

		public static string BaseRowId() {
			return "BaseRowId{Integer}{}";
		}

		public static string RowId() {
			return "RowId{Integer}{}";
		}

		public static string RowIndex() {
			return "[_InternalRowIndex]{Integer}{}";
		}

		public static string IsNull(DataType valueType) {
			// The name contains a space, as in "[Is Null$Integer]{Boolean}{False}", which is why
			// it sits inside brackets.
			return Localization.FormatInvariant("[{0}${1}]{{Boolean}}{{False}}", "Is Null", valueType.Name);
		}

		public static string IsNotNull(DataType valueType) {
			return Localization.FormatInvariant("[{0}${1}]{{Boolean}}{{False}}", "Is Not Null", valueType.Name);
		}

		public static string ConcatenateRow() {
			return "[Concatenate$String$row]{String}{}";
		}

		public static string DistinctValueCount(DataType valueType) {
			return Localization.FormatInvariant("[_InternalDistinctValueCount${0}]{{Integer}}{{}}", valueType.Name);
		}

		public static string DistinctValueCountLowerBound() {
			return "[_InternalDistinctValueCountLowerBound]{Integer}{}";
		}

		public static string DistinctValueCountUpperBound() {
			return "[_InternalDistinctValueCountUpperBound]{Integer}{}";
		}

		public static string HasInvalidRows(DataType valueType) {
			return Localization.FormatInvariant("[HasInvalidRows${0}]{{Boolean}}{{}}", valueType.Name);
		}
	}
}
