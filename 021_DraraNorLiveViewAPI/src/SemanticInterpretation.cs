using DraraNor.SB;
using System;

namespace DraraNor.LiveView.API
{
    /// <summary>
    /// Represents interpretations attached to fields in a schema.  The interpretation
    /// provides a high level hint about the meaning of the data in a particular field.
    /// </summary>
    /// <remarks>
    /// The connection handler can register for tuple updates during a query and retrieve
    /// the interpretation for the schema that's been sent by the LiveView service.
    /// <para>Note that the semantic interpretation is stored as a String, not as an enumeration.  This allows
    /// forward compatibility if LiveView finds semantic clues about some arbitrary data sources
    /// that no client has yet encountered.</para>
    /// </remarks>
    public class SemanticInterpretation : IEquatable<SemanticInterpretation>
    {

        /// <summary>
        /// Get the raw value of this SemanticInterpretation object.
        /// This can be useful if your LiveView is returning types which
        /// are unknown to the version of the LiveView API you are using.
        /// </summary>
        public String Raw { get; set; }

        #region equals,hash and to string

        /// <summary>
        /// Determine if this object is equal to another one.
        /// </summary>
        ///<param name="other">The other object.</param>
        /// <returns>True if they are equal, false otherwise.</returns>
        public bool Equals(SemanticInterpretation other)
        {
            // The object casts avoid recursing into the overloaded == operator.
            if ((object)other == null)
                return false;

            if ((object)this == other)
                return true;

            // Equality compares Raw strings only, so a new instance with the same Raw equals the
            // static constant.
            return other.Raw == this.Raw;
        }

        /// <summary>
        /// Determine if this object is equal to another one.
        /// </summary>
        ///<param name="obj">The other object.</param>
        /// <returns>True if the other object is equal to this object, false otherwise.</returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as SemanticInterpretation);
        }

        /// <summary>
        /// Check if two objects are equal.
        /// </summary>
        /// <param name="lhs">first value</param>
        /// <param name="rhs">second value</param>
        /// <returns>true if both are equal in value (non-null)</returns>
        public static bool operator ==(SemanticInterpretation lhs, SemanticInterpretation rhs)
        {
            // Two null operands are equal; one null operand is never equal to a non-null one.
            if ((object)lhs == null)
                return (object)rhs == null;
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Check if two objects are not the same.
        /// </summary>
        /// <param name="lhs">first value</param>
        /// <param name="rhs">second value</param>
        /// <returns>true if they are not null and different in value</returns>
        public static bool operator !=(SemanticInterpretation lhs, SemanticInterpretation rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Gets the hash code for this object.
        /// </summary>
        /// <returns>the hash value</returns>
        public override int GetHashCode()
        {
            // Throws NullReferenceException when Raw is null, although Equals accepts two null Raw
            // values as equal.
            return this.Raw.GetHashCode();
        }

        /// <summary>
        /// Convert this object to a string representation.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns null when Raw is null.
            return this.Raw;
        }
        #endregion

        /// <summary>
        /// Indicates that this field represents an absolute instant in time.
        /// </summary>
        public static SemanticInterpretation TIMESTAMP_ABSOLUTE = new SemanticInterpretation { Raw = "TIMESTAMP_ABSOLUTE" };

        /// <summary>
        /// Indicates that this field represents a time or date range.
        /// </summary>
        [Obsolete("Use TIMESTAMP_INTERVAL")]
        public static SemanticInterpretation TIMESTAMP_RELATIVE = new SemanticInterpretation { Raw = "TIMESTAMP_RELATIVE" };

        /// <summary>
        /// Indicates that this field represents a time or date range.
        /// </summary>
        public static SemanticInterpretation TIMESTAMP_INTERVAL = new SemanticInterpretation { Raw = "TIMESTAMP_INTERVAL" };

        /// <summary>
        /// Indicates that this field represents currency.
        /// </summary>
        public static SemanticInterpretation CURRENCY = new SemanticInterpretation { Raw = "CURRENCY" };

        /// <summary>
        /// Indicates that this field represents temperature.
        /// </summary>
        public static SemanticInterpretation TEMPERATURE = new SemanticInterpretation { Raw = "TEMPERATURE" };

        /// <summary>
        /// Indicates that the field represents a geospatial latitude.
        /// </summary>
        public static SemanticInterpretation LATITUDE = new SemanticInterpretation { Raw = "LATITUDE" };

        /// <summary>
        /// Indicates that the field represents a geospatial longitude.
        /// </summary>
        public static SemanticInterpretation LONGITUDE = new SemanticInterpretation { Raw = "LONGITUDE" };
    }
}
