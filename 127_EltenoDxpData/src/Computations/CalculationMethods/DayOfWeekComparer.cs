using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// A comparer for including localization for the day of week calculation.
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(5, 0)]
	internal class DayOfWeekComparer : Comparer<int>, ISerializable, IObjectReference
	{
		/// <summary>
		/// Just one instance.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1000", Justification = "It is only a singleton.")]
		public static readonly DayOfWeekComparer Default = new DayOfWeekComparer();

		/// <summary>
		/// A private constructor keeps Default as the only instance created in code;
		/// deserialization swaps any copy back through GetRealObject.
		/// </summary>
		private DayOfWeekComparer() { }

		#region Serialization
		private DayOfWeekComparer(SerializationInfo info, StreamingContext context)
		{
		}

		#endregion

		/// <inheritdoc />
		public object GetRealObject(StreamingContext context)
		{
			// Deserialized copies resolve to the singleton, so equality and reference checks still
			// hold.
			return Default;
		}

		/// <inheritdoc />
		public override int Compare(int x, int y)
		{
			// The culture is read on every call, so the ordering follows the current culture at
			// compare time rather than at construction.
			var fdow = (int) Localization.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			var sx = Shift(x, fdow);
			var sy = Shift(y, fdow);
			return Comparer<int>.Default.Compare(sx, sy);
		}

		/// <inheritdoc />
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
		}

		/// <inheritdoc />
		public override int GetHashCode()
		{
			// A constant hash is consistent with Equals, which treats every instance as equal.
			return 42; // ALl instances of this class are the same and equal.
		}

		/// <inheritdoc />
		public override bool Equals(object obj)
		{
			return obj is DayOfWeekComparer;
		}

		/// <summary>
		/// Days before the first day of the week move past Saturday. For example, with Monday as
		/// the first day (1), Sunday (0) becomes 7 and sorts last.
		/// </summary>
		private static int Shift(int i, int firstDayOfWeek)
		{
			if (i < firstDayOfWeek)
				return i + 7;
			return i;
		}
	}
}
