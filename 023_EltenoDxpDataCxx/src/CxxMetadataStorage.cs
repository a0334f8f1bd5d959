/*
 * Base for session-level metadata setup. The static helpers wrap native formatter and comparer
 * handles in CxxFormatter and CxxComparer objects. Derived classes call SetDefaultMetadata to
 * register a formatter, a comparer and a properties callback as the session's defaults for one
 * data type.
 */
using System;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx {
	internal abstract class CxxMetadataStorage {
		private readonly CxxSession session;

		protected CxxMetadataStorage(CxxSession session) {
			this.session = session;
		}

		public static CxxFormatter CreateStringFormatter(bool truncate, string invalidValue) {
			return new CxxFormatter(NativeMethods.Instance.CreateStringFormatter(truncate, invalidValue));
		}

		public static CxxFormatter CreateNumericFormatter(CxxDataType datatype, string negativeSign, int negativePattern,
			int[] groupSizes, string groupSeparator, string decimalSeparator, int decimalDigits, string invalidValue) {
			return new CxxFormatter(NativeMethods.Instance.CreateNumericFormatter(datatype, negativeSign, negativePattern,
				groupSizes, groupSeparator, decimalSeparator, decimalDigits, invalidValue));
		}

		/// <summary>
		/// When the native call returns a zero pointer, this returns null instead of a wrapper, so
		/// callers must check the result before using it.
		/// </summary>
		public static CxxComparer CreateComparer(string localeName, bool ignoreCase) {
			var comparerHandle = NativeMethods.Instance.SessionCreateComparer(localeName, ignoreCase);
			if (comparerHandle.Pointer != IntPtr.Zero) {
				return new CxxComparer(comparerHandle);
			}
			return null;
		}

		protected static CxxFormatter CreateFormatter(BlockFormatterWorker callback, CxxDataType dataType, string invalidValue) {
			return new CxxFormatter(NativeMethods.Instance.SessionCreateFormatter(callback, dataType, invalidValue));
		}

		protected static CxxComparer CreateComparer(PairComparerWorker comparerWorker, CxxDataType dataType) {
			return new CxxComparer(NativeMethods.Instance.SessionCreateComparer(comparerWorker, dataType));
		}

		protected void SetDefaultMetadata(CxxDataType dataType, CxxFormatter formatter, CxxComparer comparer, PropertiesWorker propertiesCallback) {
			// Reads formatter.Handle and comparer.Handle, so neither argument may be null,
			// including a null returned by CreateComparer.
			NativeMethods.Instance.SessionSetDefaultMetaData(this.session.Handle, dataType, formatter.Handle, comparer.Handle, propertiesCallback);
		}
	}
}
