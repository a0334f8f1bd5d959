/*
 * Defines the untyped and typed base classes for per-row values that track which rows are valid.
 * Callers index rows, check validity and enumerate, and subclasses supply the storage. Untyped
 * enumeration goes through GetEnumeratorCore, which the typed subclass routes to its typed
 * GetEnumerator, so both interfaces enumerate through the same method.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using log4net;

namespace Elteno.Dxp.Data.Cxx
{
	internal abstract class InternalRowValues : IEnumerable
	{
		protected static readonly ILog Logger = LogManager.GetLogger(typeof(InternalRowValues));

		public abstract int Count
		{
			get;
		}

		public abstract bool HasInvalidRows
		{
			get;
		}

		public abstract bool HasNoInvalidRows
		{
			get;
		}

		public abstract bool HasValidRows
		{
			get;
		}

		public abstract object this[int index]
		{
			get;
		}

		public abstract bool AllValuesAreUnique();

		public abstract bool IsInvalid(int rowIndex);

		public abstract bool IsValid(int rowIndex);

		public abstract IndexSet ObsoleteInvalidValues();

		/// <summary>
		/// Valid rows are the complement of the invalid rows: the invalid set is cloned, made
		/// writable, then inverted with Not.
		/// </summary>
		public IndexSet ObsoleteValidValues()
		{
			return ObsoleteInvalidValues().Clone().AsWritable().Not();
		}

		public abstract DataValue GetDataValue(int rowindex);
		protected abstract IEnumerator GetEnumeratorCore();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumeratorCore();
		}
	}

	internal abstract class InternalRowValues<T> : InternalRowValues, IEnumerable<T>
	{
		public abstract new IEnumerator<T> GetEnumerator();

		protected override IEnumerator GetEnumeratorCore()
		{
			return GetEnumerator();
		}
	}
}
