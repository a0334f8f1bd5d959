using System;
using System.Collections.Generic;
using System.Reflection;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.License
{
	/// <summary>
	/// Base class of all licenses. A license has an id, a name and a description, and its
	/// functions are the <see cref="LicensedFunction"/> fields of its nested <c>Functions</c> class.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class License
	{
		private readonly string id;
		private readonly string name;
		private readonly string description;

		/// <summary>
		/// Creates a license with the given id, name and description.
		/// </summary>
		[ApiVersion("2.0")]
		protected License(string id, string name, string description)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString(nameof(id), id);
			this.id = id;
			this.name = name;
			this.description = description;
		}

		/// <summary>
		/// Gets the id of the license.
		/// </summary>
		[ApiVersion("2.0")]
		public string Id => id;

		/// <summary>
		/// Gets the display name of the license.
		/// </summary>
		[ApiVersion("2.0")]
		public string Name => name;

		/// <summary>
		/// Gets the description of the license.
		/// </summary>
		[ApiVersion("2.0")]
		public string Description => description;

		/// <summary>
		/// Gets the functions of this license: the public static <see cref="LicensedFunction"/>
		/// fields of the nested <c>Functions</c> class of the license type (or of its nearest base
		/// type that has one) whose parent is this license.
		/// </summary>
		internal IEnumerable<LicensedFunction> LicensedFunctions
		{
			get
			{
				var result = new List<LicensedFunction>();
				for (Type type = GetType(); type != null && type != typeof(object); type = type.BaseType)
				{
					Type functionsType = type.GetNestedType("Functions", BindingFlags.Public | BindingFlags.NonPublic);
					if (functionsType == null)
						continue;

					foreach (FieldInfo functionField in functionsType.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy))
					{
						if (functionField.GetValue(null) is LicensedFunction function && function.ParentId == id && !result.Contains(function))
							result.Add(function);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Compares two functions of this license for sorting: negative if <paramref name="lf1"/>
		/// comes first, zero if equal, positive if it comes after <paramref name="lf2"/>. By
		/// default the functions are ordered by name.
		/// </summary>
		[ApiVersion("2.0")]
		public virtual int Compare(LicensedFunction lf1, LicensedFunction lf2)
		{
			Robustness.ValidateArgumentNotNull(nameof(lf1), lf1);
			Robustness.ValidateArgumentNotNull(nameof(lf2), lf2);
			return string.Compare(lf1.Name, lf2.Name, StringComparison.CurrentCulture);
		}

		/// <summary>
		/// Compares two licenses by name, for sorting.
		/// </summary>
		internal static int Compare(License l1, License l2)
		{
			Robustness.ValidateArgumentNotNull(nameof(l1), l1);
			Robustness.ValidateArgumentNotNull(nameof(l2), l2);
			int result = string.Compare(l1.Name, l2.Name, StringComparison.CurrentCulture);
			return result != 0 ? result : string.CompareOrdinal(l1.Id, l2.Id);
		}

		public override string ToString()
		{
			return id;
		}

		/// <summary>
		/// Base class of the nested <c>Functions</c> classes that hold the functions of a license.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class Functions
		{
			private const string BuiltInLicenseId = "Elteno.Dxp.Framework.License";

			/// <summary>
			/// A function that is always enabled, for things that need no license.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly LicensedFunction AlwaysEnabled = new LicensedFunction("alwaysEnabled", "Always enabled", string.Empty, BuiltInLicenseId, string.Empty);

			/// <summary>
			/// A function that is never enabled.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly LicensedFunction AlwaysDisabled = new LicensedFunction("alwaysDisabled", "Always disabled", string.Empty, BuiltInLicenseId, string.Empty);

			/// <summary>
			/// Constructor.
			/// </summary>
			[ApiVersion("2.0")]
			protected Functions()
			{
			}

			/// <summary>
			/// Creates a function of the license with id <paramref name="licenseId"/>.
			/// </summary>
			[ApiVersion("2.0")]
			protected static LicensedFunction CreateLicensedFunction(string id, string name, string description, string licenseId, string licenseName)
			{
				return new LicensedFunction(id, name, description, licenseId, licenseName);
			}
		}
	}
}
