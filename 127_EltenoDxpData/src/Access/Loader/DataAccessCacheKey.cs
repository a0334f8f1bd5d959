/*
 * Identifies a cache entry by a hash value and carries its expiration time and an optional display
 * text. Equality and hash code use only the hash value, so keys with different expirations or
 * texts are the same dictionary key.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;



namespace Elteno.Dxp.Data.Access.Loader
{
    [Immutable]
    internal sealed class DataAccessCacheKey : IEquatable<DataAccessCacheKey>
    {
        private readonly string displayString;

        private readonly DateTime expirationTime;

        private readonly HashValue hashValue;

        /// <summary>
        /// Gives each instance its own text for ToString when no display string was supplied; it
        /// plays no part in equality.
        /// </summary>
        private readonly Guid id = Guid.NewGuid();

        public DataAccessCacheKey(HashValue hashValue, DateTime expirationTime, string displayString)
        {
            this.hashValue = hashValue;
            this.expirationTime = expirationTime;
            this.displayString = displayString;
        }

        /// <summary>
        /// Leaves the expiration at default(DateTime), which every current time is later than.
        /// </summary>
        public DataAccessCacheKey(HashValue hashValue)
            : this(hashValue, default(DateTime), null)
        {
        }

        public DateTime BestBefore
        {
            get { return this.expirationTime; }
        }

        public override string ToString()
        {
            return this.displayString ?? this.id.ToString();
        }

        public override bool Equals(object obj)
        {
            var b = obj as DataAccessCacheKey;
            return b != null && this.hashValue.Equals(b.hashValue);
        }

        public override int GetHashCode()
        {
            return this.hashValue.GetHashCode();
        }

        bool IEquatable<DataAccessCacheKey>.Equals(DataAccessCacheKey other)
        {
            return other != null && this.hashValue.Equals(other.hashValue);
        }
    }
}
