using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals.Maps
{

    /// <summary>
    /// A class representing a inclusive range of Zoom levels.
    /// 
    /// Start and End values may be left unspecified for an infinit range. You
    /// also need only to specify one of the Values, as the other will be
    /// treated as left unspecified if it has no value. Values are zero based
    /// since this is the common case in the world of WMS.
    /// </summary>
	[Serializable]
	[ImmutableAttribute]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(14, 0)]
	public sealed class ZoomLevelRange : ISerializable, IEquatable<ZoomLevelRange> {

        /// <summary>
        /// Represents the unlimited range which encloses all possible values.
        /// </summary>
        [ApiVersion("6.5.0")]
        public static readonly ZoomLevelRange Unlimited = new ZoomLevelRange(null, null);         


        /// <summary>
        /// Inclusive bounds applied to any Start or End that is given; null ends skip this check.
        /// </summary>
        internal const int Minimum = 0;
        internal const int Maximum = 18;

        private readonly bool startInUse;
	    /// <summary>
	    /// When the matching flag is false the value stays 0 and is only used for equality and
	    /// hashing.
	    /// </summary>
	    private readonly int start = 0;
	    private readonly bool endInUse;
	    private readonly int end = 0;

        /// <summary>
        /// Creates a new ZoomLevelRange.
        /// </summary>
        /// <param name="start">Start value in zoom levels. Null can be used if the Start value should be unlimited. Valid value range: 0-18, inclusive.</param>
        /// <param name="end">End value in zoom levels. Null can be used if the End value should be unlimited. Valid value range: 0-18, inclusive.</param>
        [ApiVersion("6.5.0")]
        public ZoomLevelRange(int? start, int? end) {
            // Each given end is first checked for negatives so a negative value fails with that
            // message rather than the range message.
            if (start != null) {
                Robustness.ValidateArgumentNotNegative("start", start.Value);
            }

            if (end != null) {
                Robustness.ValidateArgumentNotNegative("end", end.Value);
            }

            // Order is checked only when both ends are set; an open side never conflicts. Equal
            // values such as (5, 5) are allowed.
            if (start != null && end != null) {
                Robustness.ValidateArgumentSatisfiesCondition(start <= end, "end",
                    "The end value must be larger than or equal to the start value");
            }
    
            // An upper bound above 18, such as (3, 20), passes the earlier checks and is rejected
            // here.
            if (start != null) {
                Robustness.ValidateArgumentRange("start", Minimum, Maximum, start.Value);
            }
            
            if (end != null)
            {
                Robustness.ValidateArgumentRange("end", Minimum, Maximum, end.Value);
            }

            // A null side stores flag false and value 0, so (null, 5) and (0, 5) stay distinct
            // through the flags.
            startInUse = start != null;
            this.start = start.GetValueOrDefault();
            endInUse = end != null;
            this.end = end.GetValueOrDefault();
        }
        
        /// <summary>
        /// Reads the keys written by GetObjectData; renaming either side breaks saved documents.
        /// </summary>
        private ZoomLevelRange(SerializationInfo info, StreamingContext context) {
            startInUse = info.GetBoolean("StartInUse");
            start = info.GetInt32("Start");
            endInUse = info.GetBoolean("EndInUse");
            end = info.GetInt32("End");
        }

        /// <summary>
        /// The start value of this range, may be null
        /// </summary>
        public int? Start {
            [ApiVersion("6.5.0")]
            get { return startInUse ? (int?)start : null; }
        }

        /// <summary>
        /// The end value of this range, may be null
        /// </summary>
        public int? End {
            [ApiVersion("6.5.0")]
            get { return endInUse ? (int?)end : null; }
        }
        
        /// <summary>
        /// Indicates whether two ZoomLevelRange objects are equal. 
        /// </summary>
        [ApiVersion("6.5.0")]
        public static bool operator ==(ZoomLevelRange range1, ZoomLevelRange range2) {
            // Checked first so two nulls compare equal, and one null with one non-null compares
            // unequal.
            if (ReferenceEquals(range1, range2)) {
                return true;
            }
            if ((object) range1 == null || (object) range2 == null) {
                return false;
            }
            return range1.Equals(range2);
        }

        /// <summary>
        /// Indicates whether two ZoomLevelRange objects are not equal. 
        /// </summary>
        [ApiVersion("6.5.0")]
        public static bool operator !=(ZoomLevelRange range1, ZoomLevelRange range2) {
            return !(range1 == range2);
        }

        [ApiVersion("6.5.0")]
        public override bool Equals(object obj) {
            if (obj == null) {
                return false;
            }
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            return obj is ZoomLevelRange && Equals((ZoomLevelRange) obj);
        }

        [ApiVersion("6.5.0")]
        public override int GetHashCode() {
            unchecked {
                 var result = 23;
                 // The flags are left out of the hash, so (null, 5) and (0, 5) share a hash while
                 // not being equal; this still agrees with Equals.
                 result = result * 37 + start.GetHashCode();
                 result = result * 37 + end.GetHashCode();
                 return result;
            }
        }

        [ApiVersion("6.5.0")]
        public bool Equals(ZoomLevelRange other) {
            if ((object) other == null) {
                return false;
            }
            if (ReferenceEquals(this, other)) {
                return true;
            }
            // Stored values are compared even when a side is unused; this is sound only because an
            // unused side always holds 0.
            return startInUse == other.startInUse && start == other.start && endInUse == other.endInUse && end == other.end;
        }

        [ApiVersion("6.5.0")]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
            // Flags and values are written separately so an open end survives a save and reload.
            info.AddValue("StartInUse", startInUse);
            info.AddValue("Start", start);
            info.AddValue("EndInUse", endInUse);
            info.AddValue("End", end);
        }
    }
}
