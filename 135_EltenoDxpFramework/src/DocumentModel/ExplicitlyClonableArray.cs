/*
 * Wraps an array of reference-type elements so it can take part in explicit cloning. Clone builds
 * a new wrapper whose elements are clones of the Node elements. UpdateReferences then replaces, in
 * place, each element found in the clone map with its clone.
 */
namespace Elteno.Dxp.Framework.DocumentModel
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Wraps an simple array and makes it explicit clonable
	/// </summary>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[NotPersisted]
	internal class ExplicitlyClonableArray<T> : IExplicitlyClonable where T : class
	{
		private readonly T[] array;

        public ExplicitlyClonableArray( T[] array )
		{
			this.array = array;
		}

		public T[] Array
		{
			get { return array; }
		}

		Object IExplicitlyClonable.Clone( CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext )
		{
			// Clone inner items...
			T[] clone = null;
			if( array != null )
			{
				// The clone has the same length as the source. Elements that are not Node stay
				// null in it, and a null source array yields a wrapper around null.
				clone = new T[this.array.Length];

				for( int i = 0; i < array.Length; i++ )
				{
					var node = array[i] as Node;
					if( node != null )
					{
						var cloned = node.NodeInternals.Clone( dict, targetState, sContext, dContext ) as T;
						clone[i] = cloned;
					}
				}
			}

			return new ExplicitlyClonableArray<T>( clone );
		}

		void IExplicitlyClonable.UpdateReferences( CloneDict dict )
		{
			// Update references to nodes inside the array
			if( typeof( Node ).IsAssignableFrom( typeof( T ) ) && array != null )
			{
				for( int i = 0; i < array.Length; i++ )
				{
					var value = array[i];
					Node node;
					// Elements that have no entry in OriginalToCloneMap are left as they are.
					if( dict.OriginalToCloneMap.TryGetValue( (Node)(object)value, out node ) )
					{
						array[i] = (T)(object)node;
					}
				}
			}
		}
	}
}
