using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Portfolio
{
    /// <summary>
    /// Provides a equality comparer based on the equal method of the objects used.
    /// </summary>
    /// <typeparam name="T">The type of object to compare. Type must implement IContentEquatable interface.</typeparam>
    class ContentEqualityComparer<T> : IEqualityComparer<T> where T : Model.IContentEquatable<T>
    {
        #region Public methods

        /// <summary>
        /// Two nulls are equal; if only y is null, the result depends on EqualContent handling
        /// null.
        /// </summary>
        public bool Equals(T x, T y)
        {
            if (x == null)
            {
                return (y == null);
            }
            else
            {
                return x.EqualContent(y);
            }
        }

        /// <summary>
        /// Must agree with EqualContent: equal content has to give equal hash codes, or hashed
        /// collections miss matches.
        /// </summary>
        public int GetHashCode(T obj)
        {
            return obj.GetContentHashCode();
        }
        #endregion
    }

}
