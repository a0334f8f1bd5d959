using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// An instance of this class describes how to create an instance of a specific data source type.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class DataSourceFactory
	{
		/// <summary>
		/// Creates an instance of this class.
		/// </summary>
		/// <param name="typeId">The type identifier.</param>
		/// <param name="dataSourceType">The newly created data source type.</param>
		/// <param name="requiredLicenses">The required licenses.</param>
		[Elteno.Dxp.Internal.Protected]
		internal DataSourceFactory(TypeIdentifier typeId, Type dataSourceType, params ILicensedFeature[] requiredLicenses)
		{
			// Both arguments are checked for null and the type is checked to derive from
			// DataSource, so TypeId and DataSourceType are never null afterwards.
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			Robustness.ValidateArgumentNotNull("dataSourceType", dataSourceType);

			if (!typeof(DataSource).IsAssignableFrom(dataSourceType))
			{
				throw new ArgumentException("The dataSourceType must be a DataSource.");
			}

			this.typeId = typeId;
			this.dataSourceType = dataSourceType;
			// The params array is kept as given; a caller's array that changes later changes the
			// licence check.
			this.requiredLicenses = requiredLicenses;
		}

		/// <summary>
		/// Creates a new instance of this data source.
		/// </summary>
		/// <returns>A newly created data source.</returns>
		internal abstract DataSource Create();

		internal bool IsLicensed(LicenseManager licenseManager)
		{
			// Null entries are skipped, and an empty array means the factory is always licensed;
			// every non-null licence must be enabled.
			for (int i = 0; i < this.requiredLicenses.Length; i++)
			{
				ILicensedFeature license = this.requiredLicenses[i];

				if (license != null)
				{
					if (!licenseManager.IsEnabled(license))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The ID for this type.
		/// </summary>
		internal TypeIdentifier TypeId
		{
			get
			{
				return this.typeId;
			}
		}

		/// <summary>
		/// The type of the data source.
		/// </summary>
		internal Type DataSourceType
		{
			get
			{
				return this.dataSourceType;
			}
		}

		internal string DisplayName
		{
			get
			{
				return this.TypeId.DisplayName;
			}
		}

		internal string Description
		{
			get
			{
				return this.TypeId.Description;
			}
		}

		internal virtual bool CanCreateDataSourceInWebClient()
		{
			return false;
		}

		private readonly TypeIdentifier typeId;
		private readonly Type dataSourceType;
		private readonly ILicensedFeature[] requiredLicenses;
	}
}
