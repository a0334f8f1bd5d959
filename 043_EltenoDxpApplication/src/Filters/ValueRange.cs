using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters {
    /// <summary>
    /// Describes an inclusive range between two values.
    /// </summary>
    /// <remarks>
    /// By default, <see cref="Endpoint.Low"/> is used as lower endpoint and <see cref="Endpoint.High"/>
    /// is used as the upper endpoint in the value range.
    /// </remarks>
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [Serializable]
    public struct ValueRange : ISerializable {
        /// <summary>
        /// Either an actual value or the Endpoint.Low marker for an open lower end. It can be null
        /// only in a default-constructed or deserialized range.
        /// </summary>
        private readonly object low;

        /// <summary>
        /// Either an actual value or the Endpoint.High marker for an open upper end. It can be null
        /// only in a default-constructed or deserialized range.
        /// </summary>
        private readonly object high;

        /// <summary>
        /// Describes the low/high range endpoints values.
        /// </summary>
        [PersistenceVersion(2, 0)]
        [ApiVersion("2.0")]
        public enum Endpoint {
            /// <summary>
            /// One endpoint of the range.
            /// </summary>
            [ApiVersion("2.0")]
            Low = 0,

            /// <summary>
            /// One endpoint of the range.
            /// </summary>
            [ApiVersion("2.0")]
            High = 1
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValueRange"/> for the specified <paramref name="low"/> and 
        /// <paramref name="high"/> range close endpoint values. If any of the endpoint values is null, the corresponding 
        /// endpoint is considered infinite.
        /// </summary>
        /// <param name="low">The low range endpoint</param>
        /// <param name="high">The high range endpoint</param>
        [ApiVersion("2.0")]
        public ValueRange(object low, object high) {
            this = default;
            // A null end is replaced by its enum marker, so ranges built here are always valid.
            // For example, new ValueRange(null, 5) stores Low as Endpoint.Low and High as 5.
            this.low = low ?? Endpoint.Low;
            this.high = high ?? Endpoint.High;
        }

        /// <summary>
        /// Creates a shallow copy of the specified range.
        /// </summary>
        /// <param name="range">The range to copy.</param>
        [ApiVersion("2.0")]
        public ValueRange(ValueRange range) {
            // No null substitution is done here, so copying a default range also copies its null
            // ends.
            this.low = range.low;
            this.high = range.high;
        }

        private ValueRange(SerializationInfo info, StreamingContext context) {
            // Values are restored exactly as saved, including the enum markers and any nulls.
            this.low = info.GetValue("Low", typeof(object));
            this.high = info.GetValue("High", typeof(object));
        }
        
        /// <inheritdoc />
        [ApiVersion("2.0")]
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // The enum markers are saved as they are, so an open end stays open after a round
            // trip.
            info.AddValue("Low", this.low, typeof(object));
            info.AddValue("High", this.high, typeof(object));
        }
        
        /// <summary>
        /// Gets the low value of this <see cref="ValueRange"/>
        /// </summary>
        [ApiVersion("2.0")]
        public object Low {
            // Returns Endpoint.Low rather than null when the lower end is open, so callers must
            // test for the marker.
            [ApiVersion("2.0")]
            get { return this.low; }
        }

        /// <summary>
        /// Gets the high value of this <see cref="ValueRange"/>
        /// </summary>
        [ApiVersion("2.0")]
        public object High {
            // Returns Endpoint.High rather than null when the upper end is open.
            [ApiVersion("2.0")]
            get { return this.high; }
        }

        /// <summary>
        /// Determines if the range has been properly constructed.
        /// </summary>
        /// <returns> <c>true</c> if the range is valid, <c>false</c> otherwise.</returns>
        [ApiVersion("2.0")]
        public bool IsValidRange {
            // Only a default(ValueRange) or a deserialized range with a missing end can be
            // invalid, because the public constructor never stores null.
            [ApiVersion("2.0")]
            get { return this.low != null && this.high != null; }
        }

        /// <summary>
        /// Both ends are the open markers, so IsFullRange is true for this range.
        /// </summary>
        internal static ValueRange FullValueRange = new ValueRange(ValueRange.Endpoint.Low, ValueRange.Endpoint.High);


        /// <summary>
        /// Returns a value indicating whether this instance is the full range.
        /// </summary>
        public bool IsFullRange {
            [ApiVersion("3.3.0")]
            get {
                // The calls go on the enum markers, so a null end gives false instead of throwing.
                return Endpoint.Low.Equals(this.low) && Endpoint.High.Equals(this.high);
            }
        }

        /// <summary>
        /// Checks if the two range objexts are equal.
        /// </summary>
        /// <param name="r1">The first range operand.</param>
        /// <param name="r2">The second range operand.</param>
        /// <returns> <c>true</c> if the two ranges are equal (i.e. comparing low and high), <c>false</c> otherwise.</returns>
        [ApiVersion("2.0")]
        public static bool operator ==(ValueRange r1, ValueRange r2) {

            // if r1 is invalid, then even for r1 invalid && r2 invalid
            // the two should then be considered equal.
            if(r1.IsValidRange != r2.IsValidRange) {
                // A valid range never equals an invalid one.
                return false;
            }

            return r1.low == null || r1.low.Equals(r2.low)
               && r1.high.Equals(r2.high);
        }

        /// <summary>
        /// Checks if the two range objexts are not equal.
        /// </summary>
        /// <param name="r1">The first range operand.</param>
        /// <param name="r2">The second range operand.</param>
        /// <returns> <c>true</c> if the two ranges are not equal (i.e. comparing low and high), <c>false</c> otherwise.</returns>
        [ApiVersion("2.0")]
        public static bool operator !=(ValueRange r1, ValueRange r2) {
            // Defined through == so the two operators always agree.
            return !(r1 == r2);
        }

        /// <inheritdoc />
        [ApiVersion("2.0")]
        public override bool Equals(object obj) {
            // A boxed range of exactly this struct type is required, and null gives false.
            if(obj == null || obj.GetType() != typeof(ValueRange)) {
                return false;
            }

            return this == (ValueRange)obj;
        }

        /// <inheritdoc />
        [ApiVersion("2.0")]
        public override int GetHashCode() {
            if(!this.IsValidRange) {
                // Every invalid range gets this same hash, so invalid ranges that compare equal
                // also hash alike.
                return 0xdead;
            }

            // Both ends are non-null here because the range is valid. For example, hashes 2 and 3
            // give 2 * 37 + 3 = 77.
            return this.low.GetHashCode() * 37 + this.high.GetHashCode();
        }

        /// <inheritdoc />
        [ApiVersion("2.0")]
        public override string ToString() {
            // An invalid range prints as "ValueRange [(Invalid)]" so that its null ends are never
            // formatted.
            return "ValueRange ["
                +       (!this.IsValidRange ? "(Invalid)]" : "Low=" + this.low + ", High=" + this.high + "]")
                ;
        }
    }
}
