/*
 * Holds a choice of string ordering (ordinal, invariant or a named culture, each case sensitive or
 * not) as a ComparerType, and gives the base class a native CxxComparer built from it.
 * AsCxxComparer uses a built-in native comparer where the subtype returns one, which happens only
 * for case-sensitive ordinal and case-sensitive culture ordering. Otherwise it wraps the matching
 * .NET StringComparer in a callback comparer. Serialization stores the ComparerType, or a
 * StringComparer when the persisted version is below 37.0. Reading such a stream maps that
 * StringComparer back to a ComparerType by equality tests.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Comparer used when sorting columns with string data type. The comparison is either case
	/// sensitive or case insensitive depending on the comparer type specified.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
	[PersistenceVersion(37, 0)]
	[PersistenceCompatibilityFieldRemoved(37, 0, "stringComparer", typeof(StringComparer))]
	[PersistenceCompatibilityFieldAdded(37, 0, "comparerType", typeof(StringDataComparer.ComparerType))]
	internal sealed class StringDataComparer : DataComparer<string>
	{
		private readonly ComparerType comparerType;

		/// <summary>
		/// Called only by CreateDefault. The native comparer is built once here from the chosen
		/// type.
		/// </summary>
		private StringDataComparer(ComparerType comparerType)
			: base(comparerType.AsCxxComparer(), DataType.String)
		{
			this.comparerType = comparerType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:Elteno.Dxp.Data.Cxx.StringDataComparer"/> class with serialized data.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains the contextual information about the source or destination.</param>
		private StringDataComparer(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Streams below 37.0 hold a StringComparer, which must be matched back to a
			// ComparerType. Newer streams store the ComparerType itself.
			if (context.GetPersistedVersion(info, typeof(StringDataComparer)).IsLessThan(37, 0))
			{
				var stringComparer = info.GetValue<StringComparer>("stringComparer");
				this.comparerType = Create(stringComparer);
			}
			else
			{
				this.comparerType = info.GetValue<ComparerType>("comparerType");
			}
		}

		public static StringDataComparer CreateDefault()
		{
			// Sorts by the current culture, case sensitive. A blank culture name falls back to the
			// configured default sorting culture.
			var cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
			if (string.IsNullOrWhiteSpace(cultureName))
			{
				cultureName = Settings.Default.DefaultStringSortingCulture;
			}

			return new StringDataComparer(new CultureComparerType(cultureName, ignoreCase: false));
		}

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination of the serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Writes the field the target version expects, mirroring the deserialization
			// constructor.
			if (context.GetPersistingVersion().IsLessThan(37, 0))
			{
				info.AddValue("stringComparer", comparerType.AsStringComparer(), typeof(StringComparer));
			}
			else
			{
				info.AddValue("comparerType", comparerType, typeof(ComparerType));
			}
		}

		/// <summary>
		/// Creates a cxx comparer on deserialization.
		/// </summary>
		/// <returns>A cxx comparer.</returns>
		protected override CxxComparer CreateComparerOnDeserialization()
		{
			// Derived from comparerType in the same way the private constructor builds it.
			return comparerType.AsCxxComparer();
		}

		/// <summary>
		/// Tests the well-known comparers in turn, and the first equal one wins. The
		/// current-culture checks come before the invariant and ordinal ones, so if the current
		/// culture's comparer equals the invariant comparer, the result is a culture type.
		/// </summary>
		private static ComparerType Create(StringComparer stringComparer)
		{
			System.Globalization.CultureInfo culture = null;
			var ignoreCase = false;
			if (stringComparer.Equals(StringComparer.CurrentCulture))
			{
				culture = System.Globalization.CultureInfo.CurrentCulture;
			}
			else if (stringComparer.Equals(StringComparer.CurrentCultureIgnoreCase))
			{
				culture = System.Globalization.CultureInfo.CurrentCulture;
				ignoreCase = true;
			}
			else if (stringComparer.Equals(StringComparer.InvariantCulture))
			{
				return ComparerType.Invariant;
			}
			else if (stringComparer.Equals(StringComparer.InvariantCultureIgnoreCase))
			{
				return ComparerType.InvariantIgnoreCase;
			}
			else if (stringComparer.Equals(StringComparer.Ordinal))
			{
				return ComparerType.Ordinal;
			}
			else if (stringComparer.Equals(StringComparer.OrdinalIgnoreCase))
			{
				return ComparerType.OrdinalIgnoreCase;
			}
			else
			{
				foreach (var cultureInfo in System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures))
				{
					// For each culture the case-insensitive form is tested first and returned at
					// once. A case-sensitive match only records the culture and breaks, so it
					// reaches the shared return below with ignoreCase false.
					if (stringComparer.Equals(StringComparer.Create(cultureInfo, ignoreCase: true)))
					{
						return new CultureComparerType(cultureInfo.Name, ignoreCase: true);
					}

					if (stringComparer.Equals(StringComparer.Create(cultureInfo, ignoreCase: false)))
					{
						culture = cultureInfo;
						break;
					}
				}
			}

			// Reached without a culture when nothing matched. The result then falls back to the
			// current culture, case sensitive.
			if (culture == null)
			{
				culture = System.Globalization.CultureInfo.CurrentCulture;
			}

			return new CultureComparerType(culture.Name, ignoreCase);
		}

		/// <summary>
		/// Serializable description of an ordering. Each subtype says whether a native comparer
		/// exists and which StringComparer matches it.
		/// </summary>
		[Serializable]
		[PersistenceVersion(37, 0)]
		[PersistenceCompatibilityTypeAdded(37, 0)]
		private abstract class ComparerType
		{
			private readonly bool ignoreCase;

			/// <summary>
			/// Returning null means this ordering has no native comparer.
			/// </summary>
			protected abstract CxxComparer AsCxxComparerCore();

			internal abstract StringComparer AsStringComparer();

			protected ComparerType(bool ignoreCase)
			{
				this.ignoreCase = ignoreCase;
			}

			protected bool IgnoreCase
			{
				get
				{
					return this.ignoreCase;
				}
			}

			internal CxxComparer AsCxxComparer()
			{
				// For example, OrdinalIgnoreCase gets null from the core method and so becomes a
				// callback comparer wrapping StringComparer.OrdinalIgnoreCase.
				return this.AsCxxComparerCore() ?? MetadataStorage.CreateCallbackComparer(this.AsStringComparer(), DataType.String);
			}

			/// <summary>
			/// Shared instances that Create returns for the ordinal and invariant cases.
			/// </summary>
			public static readonly ComparerType Ordinal = new OrdinalComparerType(ignoreCase: false);
			public static readonly ComparerType OrdinalIgnoreCase = new OrdinalComparerType(ignoreCase: true);
			public static readonly ComparerType Invariant = new InvariantComparerType(ignoreCase: false);
			public static readonly ComparerType InvariantIgnoreCase = new InvariantComparerType(ignoreCase: true);
		}

		[Serializable]
		[PersistenceVersion(37, 0)]
		[PersistenceCompatibilityTypeAdded(37, 0)]
		private sealed class OrdinalComparerType : ComparerType
		{
			public OrdinalComparerType(bool ignoreCase)
				: base(ignoreCase)
			{
			}

			protected override CxxComparer AsCxxComparerCore()
			{
				// Only the case-sensitive ordinal form gets an inline comparer.
				if (!this.IgnoreCase)
				{
					return CxxComparer.CreateInlineComparer(CxxDataType.String);
				}

				return null;
			}

			internal override StringComparer AsStringComparer()
			{
				if (!this.IgnoreCase)
				{
					return StringComparer.Ordinal;
				}

				return StringComparer.OrdinalIgnoreCase;
			}
		}

		[Serializable]
		[PersistenceVersion(37, 0)]
		[PersistenceCompatibilityTypeAdded(37, 0)]
		private sealed class InvariantComparerType : ComparerType
		{
			public InvariantComparerType(bool ignoreCase)
				: base(ignoreCase)
			{
			}

			protected override CxxComparer AsCxxComparerCore()
			{
				// Invariant ordering always goes through the callback comparer.
				return null;
			}

			internal override StringComparer AsStringComparer()
			{
				if (!this.IgnoreCase)
				{
					return StringComparer.InvariantCulture;
				}

				return StringComparer.InvariantCultureIgnoreCase;
			}
		}

		[Serializable]
		[PersistenceVersion(37, 0)]
		[PersistenceCompatibilityTypeAdded(37, 0)]
		private sealed class CultureComparerType : ComparerType
		{
			private readonly string cultureName;

			public CultureComparerType(string cultureName, bool ignoreCase)
				: base(ignoreCase)
			{
				this.cultureName = cultureName;
			}

			protected override CxxComparer AsCxxComparerCore()
			{
				// Case-sensitive culture ordering gets a native comparer by culture name. The
				// ignore-case form falls back to the callback.
				if (!this.IgnoreCase)
				{
					return CxxMetadataStorage.CreateComparer(this.cultureName, ignoreCase: false);
				}

				return null;
			}

			internal override StringComparer AsStringComparer()
			{
				// The culture is created again from the stored name on each call.
				return StringComparer.Create(CultureFactory.CreateCulture(this.cultureName), this.IgnoreCase);
			}
		}
	}
}
