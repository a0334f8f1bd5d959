using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals {
	/// <summary>
	/// Definition of a relative time type, e.g. "A month ago"
	/// </summary>
	internal sealed class RelativeTimeType {
		/// <summary>
		/// Id of the base types
		/// </summary>
		public enum TypeId { Now, Yesterday, Today, ThisMonth, SecondsBeforeNow, MinutesBeforeNow, HoursBeforeNow, DaysBeforeNow, Custom }

		/// <summary>
		/// Now - the time right now
		/// </summary>
		public static readonly RelativeTimeType Now = new RelativeTimeType(TypeId.Now, false);

		/// <summary>
		/// Yesterday - the time 24 hours before the beginning of today
		/// </summary>
		public static readonly RelativeTimeType Yesterday = new RelativeTimeType(TypeId.Yesterday, false);

		/// <summary>
		/// Today - the time at the beginning of today
		/// </summary>
		public static readonly RelativeTimeType Today = new RelativeTimeType(TypeId.Today, false);

		/// <summary>
		/// This month - the time at the beginning of this month
		/// </summary>
		public static readonly RelativeTimeType ThisMonth = new RelativeTimeType(TypeId.ThisMonth, false);

		/// <summary>
		/// Seconds before now, e.g. "5 seconds before now"
		/// </summary>
		public static readonly RelativeTimeType SecondsBeforeNow = new RelativeTimeType(TypeId.SecondsBeforeNow, true);

		/// <summary>
		/// Minutes before now, e.g. "30 minutes before now"
		/// </summary>
		public static readonly RelativeTimeType MinutesBeforeNow = new RelativeTimeType(TypeId.MinutesBeforeNow, true);

		/// <summary>
		/// Hours before now, e.g. "24 hours before now"
		/// </summary>
		public static readonly RelativeTimeType HoursBeforeNow = new RelativeTimeType(TypeId.HoursBeforeNow, true);

		/// <summary>
		/// Days before now, e.g. "Today - 7 days"
		/// </summary>
		public static readonly RelativeTimeType DaysBeforeNow = new RelativeTimeType(TypeId.DaysBeforeNow, true);

		/// <summary>
		/// Custom
		/// </summary>
		public static readonly RelativeTimeType Custom = new RelativeTimeType(TypeId.Custom, false);

		/// <summary>
		/// Identity is by reference: each TypeId has exactly one shared instance, so comparisons
		/// such as "t != Custom" rely on these static fields being the only instances.
		/// </summary>
		readonly TypeId typeId;
		readonly bool requiresAmountBeforeNow;

		/// <summary>
		/// Private so that the static fields above stay the only instances of each type.
		/// </summary>
		RelativeTimeType(TypeId typeId, bool requiresAmountBeforeNow) {
			this.typeId = typeId;
			this.requiresAmountBeforeNow = requiresAmountBeforeNow;
		}

		/// <summary>
		/// Returns all types
		/// </summary>
		public static IEnumerable<RelativeTimeType> AllTypes {
			get {
				// This order is the order callers receive, so selectable types come out with Now
				// first and Custom last.
				yield return Now;
				yield return SecondsBeforeNow;
				yield return MinutesBeforeNow;
				yield return HoursBeforeNow;
				yield return DaysBeforeNow;
				yield return Today;
				yield return Yesterday;
				yield return ThisMonth;
				yield return Custom;
			}
		}

		/// <summary>
		/// Returns all types selectable by the user
		/// </summary>
		public static IEnumerable<RelativeTimeType> AllSelectableTypes {
			get {
				// Custom is excluded because it has no display name; LongDisplayName and
				// GetShortDisplayName throw for it.
				return AllTypes.Where(t => t != Custom);
			}
		}

		/// <summary>
		/// The id of this type
		/// </summary>
		public TypeId RelativeTimeTypeId {
			get {
				return typeId;
			}
		}

		/// <summary>
		/// True if this type requires an additional amount, e.g. "Now - 2 hours".
		/// </summary>
		public bool RequiresAmountBeforeNow {
			get {
				return requiresAmountBeforeNow;
			}
		}

		/// <summary>
		/// Long display name, e.g. "A minute ago"
		/// </summary>
		public string LongDisplayName {
			get {
				switch (typeId) {
					case TypeId.Now:
					return Properties.Resources.RelativeTimeType_Now;
					case TypeId.Today:
					return Properties.Resources.RelativeTimeType_StartOfToday;
					case TypeId.Yesterday:
					return Properties.Resources.RelativeTimeType_StartOfYesterday;
					case TypeId.ThisMonth:
					return Properties.Resources.RelativeTimeType_StartOfThisMonth;
					case TypeId.SecondsBeforeNow:
					return Properties.Resources.RelativeTimeType_SecondsAgo;
					case TypeId.MinutesBeforeNow:
					return Properties.Resources.RelativeTimeType_MinutesAgo;
					case TypeId.HoursBeforeNow:
					return Properties.Resources.RelativeTimeType_HoursAgo;
					case TypeId.DaysBeforeNow:
					return Properties.Resources.RelativeTimeType_DaysAgo;
					default:
					// Custom reaches this branch, so callers must not ask for a display name of
					// Custom.
					throw new EnumNotImplementedException<TypeId>(typeId);
				}
			}
		}

		bool IsBeforeNow {
			get {
				// Types anchored at a fixed point at or before the current moment, namely the
				// start of today, yesterday or this month. Now always sorts after these.
				return typeId == TypeId.ThisMonth || typeId == TypeId.Yesterday || typeId == TypeId.Today;
			}
		}

		/// <summary>
		/// Returns the type for the specified type name. Throws if the name 
		/// isn't a valid type id.
		/// </summary>
		/// <param name="typeName">The type name</param>
		/// <returns>The found type</returns>
		public static RelativeTimeType FromTypeName(string typeName) {
			TypeId typeId;
			// Enum.TryParse is case-sensitive here and also accepts numeric strings, so "3" parses
			// as the id with that value. An undefined number such as "99" passes validation but
			// fails in First below.
			Robustness.Validate(Enum.TryParse(typeName, out typeId), "Invalid type name: '{0}'.".Printf(typeName));

			// Returns the shared instance rather than a new one, which keeps reference comparisons
			// valid.
			return AllTypes.First(t => t.typeId == typeId);
		}

		/// <summary>
		/// Returns a string representation of this object
		/// </summary>
		/// <returns>A string representation of this object</returns>
		public override string ToString() {
			return typeId.ToString();
		}

		/// <summary>
		/// Returns the short display name, i.e. the name used when this type is
		/// combined with a custom amount
		/// </summary>
		/// <param name="singular">True if the amount is singular, otherwise false</param>
		/// <returns>The short display name</returns>
		public string GetShortDisplayName(bool singular) {
			switch (typeId) {
				case TypeId.Now:
				return Properties.Resources.RelativeTimeType_Now;
				case TypeId.Today:
				return Properties.Resources.RelativeTimeType_Today;
				case TypeId.Yesterday:
				return Properties.Resources.RelativeTimeType_Yesterday;
				case TypeId.ThisMonth:
				return Properties.Resources.RelativeTimeType_ThisMonth;
				case TypeId.SecondsBeforeNow:
				// The amount must be exactly one for the singular form, e.g. "1 hour" but "2
				// hours" or "0 hours".
				return singular == false
					? Properties.Resources.RelativeTimeType_Seconds
					: Properties.Resources.RelativeTimeType_Second;
				case TypeId.MinutesBeforeNow:
				return singular == false
					? Properties.Resources.RelativeTimeType_Minutes
					: Properties.Resources.RelativeTimeType_Minute;
				case TypeId.HoursBeforeNow:
				return singular == false
					? Properties.Resources.RelativeTimeType_Hours
					: Properties.Resources.RelativeTimeType_Hour;
				case TypeId.DaysBeforeNow:
				return singular == false
					? Properties.Resources.RelativeTimeType_Days
					: Properties.Resources.RelativeTimeType_Day;
				default:
				throw new EnumNotImplementedException<TypeId>(typeId);
			}
		}

		/// <summary>
		/// Compares this type with another type
		/// </summary>
		/// <param name="other">The other type</param>
		/// <returns>A negative integer if this type comes first, a positive
		/// integer if the other type comes first, and null if ordering isn't
		/// determined by the type</returns>
		public int? CompareTo(RelativeTimeType other) {
			// Only two pairs are ordered: Today after Yesterday, and Now after any start-of-period
			// type. Any other pair, including a type compared with itself, yields null.
			Func<RelativeTimeType, RelativeTimeType, int?> f = (a, b) => {
				if (a.typeId == TypeId.Today && b.typeId == TypeId.Yesterday)
					return 1;

				if (a.typeId == TypeId.Now && b.IsBeforeNow)
					return 1;

				return null;
			};

			var result = f(this, other);

			// If only the reversed pair is ordered, its sign is flipped. For example, Yesterday
			// compared with Today gives -1, and Now compared with ThisMonth gives 1.
			return result.HasValue
				? result.Value
					: f(other, this).HasValue
						? -f(other, this).Value
						: (int?)null;
		}
	}
}
