/*
 * Compares doubles as equal when their invariant-culture strings match, and otherwise orders them
 * with the invariant default comparer. The non-generic overload accepts only boxed doubles. The
 * inner comparer is not serialized and is recreated on deserialization.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Security;
using System.Globalization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Represent a comparer for doubles that doesn't take precision into account but simply
    /// converts the value to a string and compares the results.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    internal class DoubleComparerAsString : IComparer<double>, IComparer, ISerializable
    {
        /// <summary>
        /// Not serialized; both constructors set it, so Compare never sees it unset after
        /// construction or deserialization.
        /// </summary>
        [NonSerialized]
        private System.Collections.IComparer defaultComparer;

        /// <summary>
        /// Constructs a new DoubleComparerAsString instance.
        /// </summary>
        public DoubleComparerAsString()
        {
            this.defaultComparer = System.Collections.Comparer.DefaultInvariant;
        }

        #region IComparer<double> Members

        public int Compare(double x, double y)
        {
            // Two values whose invariant text is identical count as equal even if their binary
            // values differ; only when the text differs does the default comparer decide the
            // order.
            if (x.ToString(NumberFormatInfo.InvariantInfo) == y.ToString(NumberFormatInfo.InvariantInfo))
            {
                return 0;
            }
            return this.defaultComparer.Compare((object)x,(object) y);
        }

        #endregion 

        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Both arguments must be boxed doubles; any other mix, including null, throws
            // ArgumentException.
            if (x is double && y is double)
            {
                return this.Compare((double)x, (double)y);
            }
            else
            {
                throw new ArgumentException("Invalid types for comparer");
            }
        }
        #endregion 

        #region ISerializable Members
        /// <summary>
        /// Nothing is read from info because nothing is written; only the transient comparer needs
        /// restoring.
        /// </summary>
        protected DoubleComparerAsString(SerializationInfo info, StreamingContext context)
        {
            this.defaultComparer = System.Collections.Comparer.DefaultInvariant;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
        #endregion 
    }
}
