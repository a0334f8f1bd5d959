using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Provides a base implementation for a <see cref="Cxx.CxxComparer"/> to <see cref="IComparer"/> adapter.
	/// </summary>
	[Serializable]
	[PersistenceVersion(11, 10)]
	internal abstract class DataComparer : IComparer, ISerializable, IDeserializationCallback
	{
		private readonly DataType dataType;
		/// <summary>
		/// Not serialized: the deserialization constructor recomputes it from the kind of
		/// serialization in use.
		/// </summary>
		[NonSerialized] private readonly bool binarySerialized;
		/// <summary>
		/// The native comparer cannot be serialized; it is rebuilt after deserialization through
		/// CreateComparerOnDeserialization.
		/// </summary>
		[NonSerialized] private CxxComparer comparer;

		/// <summary>
		/// Constructor for the <paramref name="comparer"/> to <see cref="IComparer"/> adapter.
		/// </summary>
		protected DataComparer(CxxComparer comparer, DataType dataType)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("comparer", comparer);
			Robustness.ValidateArgumentNotNull("dataType", dataType);
			this.comparer = comparer;
			this.dataType = dataType;
		}

		/// <summary>
		/// Deserialization constructor for the <paramref name="comparer"/> to <see cref="IComparer"/> adapter.
		/// </summary>
		protected DataComparer(SerializationInfo info, StreamingContext context)
		{
			// Versions older than 14.0 stored no data type, so those streams are treated as string
			// comparers.
			if (IsPre65NaturalStringComparer(info, context, out binarySerialized))
			{
				dataType = DataType.String;
			}
			else
			{
				dataType = (DataType)info.GetValue("dataType", typeof(DataType));
			}
	
			// With a DeserializationContext the comparer is rebuilt by a post-deserialization
			// callback; binary serialization uses IDeserializationCallback.OnDeserialization
			// instead.
			if(!binarySerialized)
				DeserializationContext.AddPostDeserializationCallback(context, OnDeserializationCallback);
		}

		/// <summary>
		/// The native comparer the adapter is based on.
		/// </summary>
		public CxxComparer CxxComparer
		{
			get { return comparer; }
		}

		#region IComparer Members

		/// <summary>
		/// Compare two objects.
		/// </summary>
		int IComparer.Compare(object x, object y)
		{
			return Compare(x, y);
		}

		#endregion
		/// <summary>
		/// Get serialization info about the object.
		/// </summary>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("dataType", DataType);
		}

		/// <summary>
		/// The data type of the comparer
		/// </summary>
		protected DataType DataType
		{
			get { return dataType; }
		}

		/// <summary>
		/// Compare two values in the underlying table sort order.
		/// </summary>
		protected abstract int Compare(object x, object y);

		/// <summary>
		/// Creates the native comparer after deserialization.
		/// </summary>
		protected abstract CxxComparer CreateComparerOnDeserialization();

		/// <summary>
		/// Called after deserialization is completed.
		/// </summary>
		protected virtual void OnDeserializationCallback()
		{
			// Assigning the comparer here rebuilds the state that was marked NonSerialized.
			comparer = CreateComparerOnDeserialization();
		}

		[DoNotUseOutsideAssembly]
		internal static IComparer CreateOperatorDefinedListComparer(DataType dataType)
		{
			var visitor = new OperatorDefinedComparerCreator(dataType);
			return dataType.Accept(visitor);
		}

		private sealed class OperatorDefinedComparerCreator : IDataTypeVisitor<IComparer>
		{
			private readonly DataType dataType;

			public OperatorDefinedComparerCreator(DataType dataType)
			{
				this.dataType = dataType;
			}

			public IComparer VisitUndefined()
			{
				throw ExceptionHelper.InvalidOperation("The low level engine does not handle undefined objects");
			}

			public IComparer VisitString()
			{
				return Visit<string>();
			}

			public IComparer VisitInteger()
			{
				return Visit<int>();
			}

			public IComparer VisitReal()
			{
				return Visit<double>();
			}

			public IComparer VisitDate()
			{
				return Visit<DateTime>();
			}

			public IComparer VisitDateTime()
			{
				return Visit<DateTime>();
			}

			public IComparer VisitTime()
			{
				return Visit<DateTime>();
			}

			public IComparer VisitCurrency()
			{
				return Visit<decimal>();
			}

			public IComparer VisitBinary()
			{
				return Visit<BinaryLargeObject>();
			}

			public IComparer VisitBoolean()
			{
				return Visit<bool>();
			}

			public IComparer VisitLongInteger()
			{
				return Visit<long>();
			}

			public IComparer VisitTimeSpan()
			{
				return Visit<TimeSpan>();
			}

			public IComparer VisitSingleReal()
			{
				return Visit<float>();
			}

			private IComparer Visit<TI>()
			{
				return ListComparer<TI>.CreateOperatorDefinedComparer(dataType);
			}
		}

		/// <summary>
		/// Utility to asses backward compatibility of the NaturalStringComparer.
		/// </summary>
		/// <returns>true if the persisted comparer version is less than 14.0, or, when binary serialized, if this is a NaturalStringComparer</returns>
		protected bool IsPre65NaturalStringComparer(SerializationInfo info, StreamingContext context, out bool isBinarySerialized)
		{
			// A null context object means the stream came from plain binary serialization and not
			// from the persistence framework.
			var deserializationContext = (DeserializationContext) context.Context;
			if (deserializationContext != null)
			{
				isBinarySerialized = false;
				PersistenceVersionAttribute version = deserializationContext.GetPersistedVersion(info, typeof(NaturalStringComparer));
				return version != null && version.IsLessThan(14, 0);
			}

			isBinarySerialized = true;
			// Binary streams carry no version information, so the check falls back to the runtime
			// type.
			return this is NaturalStringComparer;

		}

		#region IDeserializationCallback Members
		void IDeserializationCallback.OnDeserialization(object sender)
		{
			// Runs only for binary serialization, so the comparer is never rebuilt twice.
			if(binarySerialized)
				OnDeserializationCallback();
		}
		#endregion
	}

	/// <summary>
	/// Provides a base implementation for a <see cref="Cxx.CxxComparer"/> to <see cref="IComparer{T}"/> adapter.
	/// </summary>
	/// <typeparam name="T">The type of data to compare.</typeparam>
	[Serializable]
	[PersistenceVersion(11, 10)]
	internal abstract class DataComparer<T> : DataComparer, IComparer<T>
	{
		[NonSerialized]
		private ComparerFunction<T> comparerFunction;
		private static readonly ComparerGetterFinder comparerGetterFinder = new ComparerGetterFinder();

		/// <summary>
		/// Constructor for the <paramref name="comparer"/> to <see cref="IComparer{T}"/> adapter.
		/// </summary>
		protected DataComparer(CxxComparer comparer, DataType dataType) : base(comparer, dataType)
		{
			// The typed compare delegate is built from the native comparer; it must be created
			// after the base constructor has stored that comparer.
			comparerFunction = this.DataType.Accept(comparerGetterFinder)(this.CxxComparer);
		}

		/// <summary>
		/// Deserialization constructor for the <see cref="IComparer{T}"/> adapter 
		/// </summary>
		protected DataComparer(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Compare two values in the underlying table sort order.
		/// </summary>
		public int Compare(T x, T y)
		{
			return comparerFunction(x, y);
		}

		/// <summary>
		/// Get serialization info about the object.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}


		/// <summary>
		/// Compare two values in the underlying table sort order.
		/// </summary>
		protected sealed override int Compare(object x, object y)
		{
			// Nulls sort first: null equals null and is less than any other value.
			if (x == null)
			{
				return (y == null) ? 0 : -1;
			}
			else if (y == null)
			{
				return 1;
			}
			else if (x is T && y is T)
			{
				// Values of the comparer's own type use the native comparison and follow the table
				// sort order.
				return comparerFunction((T) x, (T) y);
			}
			else if ((x is IComparable) && (y is IComparable))
			{
				// fallback: if we cannot access the comparer we take the specified type
				return ((IComparable) x).CompareTo(y);
			}
			else
			{
				throw ExceptionHelper.Argument("Both items to compare should either be of type {0} or IComparable", typeof(T).FullName);
			}
		}

		/// <summary>
		/// Called after deserialization is completed.
		/// </summary>
		protected sealed override void OnDeserializationCallback()
		{
			base.OnDeserializationCallback();

			// The delegate is rebuilt only after the base class has recreated the native comparer
			// it wraps.
			comparerFunction = this.DataType.Accept(comparerGetterFinder)(this.CxxComparer);
		}

		private sealed class ComparerGetterFinder : IDataTypeVisitor<Cxx.ComparerGetter<T>>
		{
			public ComparerGetter<T> VisitUndefined()
			{
				throw ExceptionHelper.InvalidOperation("Undefined is not a supported datatype");
			}

			public ComparerGetter<T> VisitString()
			{
				return (ComparerGetter<T>)(object)CxxComparer.StringComparerGetter;
			}

			public ComparerGetter<T> VisitInteger()
			{
				return (ComparerGetter<T>)(object)CxxComparer.IntegerComparerGetter;
			}

			public ComparerGetter<T> VisitReal()
			{
				return (ComparerGetter<T>)(object)CxxComparer.RealComparerGetter;
			}

			public ComparerGetter<T> VisitDate()
			{
				return (ComparerGetter<T>)(object)CxxComparer.DateComparerGetter;
			}

			public ComparerGetter<T> VisitDateTime()
			{
				return (ComparerGetter<T>)(object)CxxComparer.DateTimeComparerGetter;
			}

			public ComparerGetter<T> VisitTime()
			{
				return (ComparerGetter<T>)(object)CxxComparer.TimeComparerGetter;
			}

			public ComparerGetter<T> VisitCurrency()
			{
				return (ComparerGetter<T>)(object)CxxComparer.CurrencyComparerGetter;
			}

			public ComparerGetter<T> VisitBinary()
			{
				return (ComparerGetter<T>)(object)binaryComparerGetter;
			}

			public ComparerGetter<T> VisitBoolean()
			{
				return (ComparerGetter<T>)(object)CxxComparer.BoolComparerGetter;
			}

			public ComparerGetter<T> VisitLongInteger()
			{
				return (ComparerGetter<T>)(object)CxxComparer.LongIntegerComparerGetter;
			}

			public ComparerGetter<T> VisitTimeSpan()
			{
				return (ComparerGetter<T>)(object)CxxComparer.TimeSpanComparerGetter;
			}

			public ComparerGetter<T> VisitSingleReal()
			{
				return (ComparerGetter<T>)(object)CxxComparer.SingleRealComparerGetter;
			}

			/// <summary>
			/// Binary values are compared as raw byte arrays taken from both objects.
			/// </summary>
			private static readonly ComparerGetter<BinaryLargeObject> binaryComparerGetter = cmp => (x, y) => cmp.CompareBinary(x.GetBytes(), y.GetBytes());
		}
	}
}
