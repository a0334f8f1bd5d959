/*
 * Provides an IList<T> whose contents are shared by all sessions and copied on write for each
 * session. Every read first asks SessionOverrides.CurrentOverrides for a Delta registered for this
 * list and uses it when found; otherwise it reads the shared list. Every write first gets or
 * creates that Delta, which starts as a full copy of the shared elements, so edits never reach
 * sharedValues. Elements that implement ISharedComponent are resolved through the factory, whose
 * callback writes the replacement back into the same slot.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class SharedList<T> : IList<T>
	{
		/// <summary>
		/// Written only by the constructor and by factory callbacks; session edits go to a Delta
		/// instead.
		/// </summary>
		private readonly List<T> sharedValues;


		public SharedList(IList<T> values, SharedComponentFactory sharedComponentFactory)
		{
			// A null source gives an empty shared list rather than an error.
			if (values == null)
			{
				sharedValues = new List<T>(0);
			}
			else
			{
				sharedValues = new List<T>(values.Count);
				sharedValues.AddRange(values);
			}
			for (int i = 0; i < sharedValues.Count; i++)
			{
				ISharedComponent sharedComponent = sharedValues[i] as ISharedComponent;
				if (sharedComponent != null)
				{
					// The for loop shares one `i` across iterations, so the closure needs its own
					// copy; without it every callback would write at index Count, past the end.
					int copyOfI = i;
					// The cast assumes the factory hands back an object assignable to T.
					sharedComponentFactory.Get(sharedComponent, value => sharedValues[copyOfI] = (T) value);
				}
			}
		}



        public int Count
        {
            get
            {
                Delta delta;

                // Once a session has a Delta, it is that session's whole view: with shared [a, b],
                // a session that adds c sees Count 3, while other sessions still see 2.
                if (TryGetDeltaForInspection(out delta))
                {
                    return delta.List.Count;
                }
                return this.sharedValues.Count;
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
                return this.sharedValues[index];
            }
			set
            {
                // Even a plain index write copies the whole shared list into the session first, so
                // the index is checked against that copy.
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
            return this.sharedValues.Contains(item);
		}



		public void CopyTo(T[] array, int arrayIndex)
		{
            Delta delta;

            if (TryGetDeltaForInspection(out delta))
            {
                delta.List.CopyTo(array, arrayIndex);
            }
            else
            {
                this.sharedValues.CopyTo(array, arrayIndex);
            }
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
		/// Because this is an iterator, the Delta lookup happens on the first MoveNext, not when
		/// GetEnumerator is called.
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
            else
            {
                foreach (T x in this.sharedValues)
                {
                    yield return x;
                }
            }
        }



		public int IndexOf(T item)
		{
            Delta delta;

            if (TryGetDeltaForInspection(out delta))
            {
                return delta.List.IndexOf(item);
            }
            return this.sharedValues.IndexOf(item);
		}



		public void Insert(int index, T item)
		{
            GetDeltaForModification().List.Insert(index, item);
		}



		public void RemoveAt(int index)
		{
			throw new NotImplementedException();
		}



		/// <summary>
		/// Get-or-create: the first modification in a session copies the shared elements and
		/// registers the copy; later modifications reuse it.
		/// </summary>
		private Delta GetDeltaForModification()
        {
            Delta delta;

            if (SessionOverrides.CurrentOverrides.TryGetListDeltaThreadSafe(this, out delta))
            {
                return delta;
            }

            // The copy takes sharedValues as they are now, including any replacements the factory
            // callbacks have already written.
            delta = new Delta(sharedValues);
            SessionOverrides.CurrentOverrides.SetListDeltaThreadSafe(this, delta);
            return delta;
        }



        private bool TryGetDeltaForInspection(out Delta delta)
        {
            return SessionOverrides.CurrentOverrides.TryGetListDeltaThreadSafe(this, out delta);
        }



        /// <summary>
        /// Holds one session's private, editable copy of the list.
        /// </summary>
        private class Delta
        {
            private readonly List<T> sessionElements;



            public Delta(List<T> sharedElements)
            {
                sessionElements = new List<T>();
                if (sharedElements != null)
                {
                    sessionElements.AddRange(sharedElements);
                }
            }



            public IList<T> List
            {
                get { return sessionElements; }
            }
        }
	}
}
