/*
 * Keeps a typed list of expression-column document nodes and also shows it as a read-only
 * collection of IExpressionColumn. Through that interface view, Contains, Count, CopyTo, Clear and
 * enumeration pass on to the typed list, while Add and Remove always throw NotSupportedException.
 * Enumeration wraps the typed enumerator in BaseEnumerator, which returns each element as
 * IExpressionColumn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A standard collection of <see cref="ExpressionColumn"/>s with a document node identity.
	/// </summary>
	/// <typeparam name="T">The element type</typeparam>
	[PersistenceVersion(2)]
	[ApiVersion(ApiVersions.V2_0)]
	[Serializable]
	public abstract class ExpressionColumnCollection<T> : DocumentNodeList<T>, ICollection<Components.IExpressionColumn> where T : ExpressionColumn
	{
		[ApiVersion(ApiVersions.V2_0)]
		public abstract class PropertyNames : DocumentNodeListBase<T>.PropertyNames
		{
			protected PropertyNames() { }
		}

		[DoNotUseOutsideAssembly]
		internal ExpressionColumnCollection() { }

		/// <summary>
		/// For internal use.
		/// </summary>
		protected ExpressionColumnCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

		/// <summary>
		/// For internal use.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#region ICollection<IExpressionColumn> Members

		/// <summary>
		/// Adding through the interface view always throws, so elements can only enter through the
		/// typed list API.
		/// </summary>
		void ICollection<Components.IExpressionColumn>.Add(Components.IExpressionColumn item)
		{
			throw new System.NotSupportedException();
		}

		bool ICollection<Components.IExpressionColumn>.Contains(Components.IExpressionColumn item)
		{
			// Items that are not a T, including null (for which `is T` is false), give false
			// without the typed Contains being called.
			return item is T && Contains((T)item);
		}

		/// <summary>
		/// No bounds check is made, so a too-short array throws IndexOutOfRangeException after the
		/// elements that fit have been written.
		/// </summary>
		void ICollection<Components.IExpressionColumn>.CopyTo(Components.IExpressionColumn[] array, int arrayIndex)
		{
			// Copying out through the interface view copies each element in enumeration order.
			using (IEnumerator<T> enumerator = GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					array[arrayIndex++] = enumerator.Current;
				}
			}
		}

		bool ICollection<Components.IExpressionColumn>.Remove(Components.IExpressionColumn item)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Reported as read-only, which matches Add and Remove throwing.
		/// </summary>
		bool ICollection<Components.IExpressionColumn>.IsReadOnly
		{
			get { return true; }
		}

		void ICollection<Components.IExpressionColumn>.Clear() { Clear(); }

		#endregion

		#region IEnumerable<IExpressionColumn> Members

		/// <summary>
		/// Wraps the live typed enumerator rather than copying, so enumeration sees the list as it
		/// is while being walked.
		/// </summary>
		IEnumerator<Components.IExpressionColumn> IEnumerable<Components.IExpressionColumn>.GetEnumerator()
		{
			return new BaseEnumerator(GetEnumerator());
		}

		int ICollection<Components.IExpressionColumn>.Count
		{
			get { return Count; }
		}
		#endregion

		#region BaseEnumerator

		/// <summary>
		/// Each member passes straight to the wrapped enumerator, and Dispose disposes it; Current
		/// is returned as IExpressionColumn, which works because T is constrained to
		/// ExpressionColumn.
		/// </summary>
		private class BaseEnumerator : IEnumerator<Components.IExpressionColumn>
		{
			IEnumerator<T> enumerator;

			public BaseEnumerator(IEnumerator<T> enumerator)
			{
				this.enumerator = enumerator;
			}

			public Components.IExpressionColumn Current
			{
				get { return enumerator.Current; }
			}

			public void Dispose()
			{
				enumerator.Dispose();
			}

			object IEnumerator.Current
			{
				get { return enumerator.Current; }
			}

			public bool MoveNext()
			{
				return enumerator.MoveNext();
			}

			public void Reset()
			{
				enumerator.Reset();
			}
		}

		#endregion
	}
}
