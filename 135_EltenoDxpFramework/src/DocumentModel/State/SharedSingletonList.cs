/*
 * Provides an IList<T> with at most one shared element, used here for owner lists. As in
 * SharedList, reads look for a per-session Delta in SessionOverrides.CurrentOverrides and
 * otherwise use sharedValue. Writes first copy the element into a Delta, so a session's list can
 * grow past one element while other sessions still see the single shared value. A null shared
 * value means the list is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
    [DoNotUseOutsideAssembly]
    internal class SharedSingletonList<T> : IList<T> where T : class
    {
        /// <summary>
        /// Null means empty. When the element is a shared component, this is set only by the
        /// factory callback.
        /// </summary>
        private T sharedValue;


        /// <summary>
        /// Gives an empty list.
        /// </summary>
        public SharedSingletonList()
        {
            sharedValue = null;
        }



        public SharedSingletonList(T singletonValue, SharedComponentFactory sharedComponentFactory)
        {
            ISharedComponent sharedComponent = singletonValue as ISharedComponent;

            if (sharedComponent == null)
            {
                sharedValue = singletonValue;
            }
            else
            {
                // Until the factory invokes the callback, sharedValue stays null and the list
                // reads as empty.
                sharedComponentFactory.Get(sharedComponent, value => sharedValue = (T)value);
            }
        }



		public int Count
        {
            get
            {
                Delta delta;

                if (TryGetDeltaForInspection(out delta))
                {
                    return delta.List.Count;
                }
                // Without a session Delta, the count is 0 or 1.
                return sharedValue == null ? 0 : 1;
            }
        }



		public bool IsReadOnly
		{
			get { throw new NotImplementedException(); }
		}



		public T this[int index]
		{
            get
            {
                Delta delta;

                if (TryGetDeltaForInspection(out delta))
                {
                    return delta.List[index];
                }
                // Only index 0 of a non-empty list is valid. Anything else throws
                // IndexOutOfRangeException, not the ArgumentOutOfRangeException that List<T>
                // throws.
                if (index == 0 && sharedValue != null)
                {
                    return sharedValue;
                    }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
			set
            {
                // On an empty shared list the new Delta is empty, so even index 0 throws from
                // List<T>.
                GetDeltaForModification().List[index] = value;
            }
		}



		public void Add(T item)
        {
            GetDeltaForModification().List.Add(item);
        }



                
		public void Clear()
		{
			throw new NotImplementedException();
        }



                
		public bool Contains(T item)
		{
            Delta delta;

            if (TryGetDeltaForInspection(out delta))
            {
                return delta.List.Contains(item);
            }
            // Null never matches. Here, matching uses Equals, while IndexOf compares references.
            return item != null && item.Equals(sharedValue);
		}



                
		public void CopyTo(T[] array, int arrayIndex)
		{
			throw new NotImplementedException();
		}



                
		public bool Remove(T item)
        {
            return GetDeltaForModification().List.Remove(item);
        }


		                
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
        }


		                
		/// <summary>
		/// Because this is an iterator, the Delta lookup happens on the first MoveNext.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
            Delta delta;

            if (TryGetDeltaForInspection(out delta))
            {
                foreach (T x in delta.List)
                {
                    yield return x;
                }
            }
            else if (sharedValue != null)
            {
                yield return sharedValue;
            }
		}


		                
		public int IndexOf(T item)
		{
            Delta delta;

            if (TryGetDeltaForInspection(out delta))
            {
                return delta.List.IndexOf(item);
            }
            // T is only constrained to class, so == compares references.
            if (sharedValue != null && sharedValue == item)
            {
                return 0;
            }
            return -1;
		}



                
		public void Insert(int index, T item)
		{
            GetDeltaForModification().List.Insert(index, item);
        }


		                
		public void RemoveAt(int index)
		{
			throw new NotImplementedException();
        }



        private Delta GetDeltaForModification()
        {
            Delta delta;

            if (SessionOverrides.CurrentOverrides.TryGetListDeltaThreadSafe(this, out delta))
            {
                return delta;
            }
            else
            {
                // The Delta starts as [sharedValue] or empty. For example, with shared A, Add(B)
                // gives this session [A, B] and Count 2, while other sessions still see 1.
                delta = new Delta(sharedValue);
                SessionOverrides.CurrentOverrides.SetListDeltaThreadSafe(this, delta);
                return delta;
            }
        }



        private bool TryGetDeltaForInspection(out Delta delta)
        {
            return SessionOverrides.CurrentOverrides.TryGetListDeltaThreadSafe(this, out delta);
        }



        private class Delta
        {
            private readonly List<T> sessionElements;



            public Delta(T sharedElement)
            {
                sessionElements = new List<T>();
                if (sharedElement != null)
                {
                    sessionElements.Add(sharedElement);
                }
            }



            public IList<T> List
            {
                get { return sessionElements; }
            }
        }
	}
}
