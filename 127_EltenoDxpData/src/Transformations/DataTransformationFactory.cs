/*
 * Factories that create data transformations and carry each type's identifier, required licenses
 * and whether users may create it. The non-generic base holds this metadata and the license check.
 * The generic layer fixes the transformation type to T, and each concrete factory constructs one
 * transformation class and stamps it with the factory's TypeId. The data function factory is also
 * hidden while offline.
 */
using System;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
	[DoNotUseOutsideAssembly]
	internal sealed class DataFunctionTransformationFactory : DataTransformationFactory<DataFunctionTransformation>
	{
		/// <summary>
		/// AlwaysEnabled is the only license given; the generic constructor marks the factory as
		/// user-creatable.
		/// </summary>
		public DataFunctionTransformationFactory()
			: base(DataTransformationTypeIdentifiers.DataFunctionDataTransformation, License.Functions.AlwaysEnabled)
		{
		}

		internal override DataTransformation Create()
		{
			DataFunctionTransformation transformation = new DataFunctionTransformation();
			// Stamping TypeId links the new transformation back to this factory's type identifier.
			transformation.TypeId = TypeId;
			return transformation;
		}

		internal override bool IsVisible(IServiceProvider serviceProvider)
		{
			// Hidden while offline, the same condition DataFunctionTransformation uses for
			// editable settings.
			return serviceProvider.GetService<ConnectivityService>().IsOnline;
		}
	}

	internal abstract class DataTransformationFactory
	{
		/// <summary>
		/// Not readonly, but only the constructor assigns it.
		/// </summary>
		TypeIdentifier typeId;
		private readonly Type dataTransformationType;
		private readonly LicensedFunction[] requiredLicenses;
		private readonly bool isUserCreateable;

		internal abstract DataTransformation Create();

		[Protected]
		internal DataTransformationFactory(TypeIdentifier typeId, Type dataTransformationType, bool isUserCreateable, params LicensedFunction[] requiredLicenses)
		{
			// Null arguments are rejected, and the type must derive from DataTransformation; for
			// example, typeof(string) throws ArgumentException.
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			Robustness.ValidateArgumentNotNull("dataTransformationType", dataTransformationType);
			if (!typeof(DataTransformation).IsAssignableFrom(dataTransformationType))
				throw new ArgumentException("The dataTransformationType must be a DataTransformation.");

			this.typeId = typeId;
			this.dataTransformationType = dataTransformationType;
			this.requiredLicenses = requiredLicenses;
			this.isUserCreateable = isUserCreateable;
		}

		/// <summary>
		/// Every non-null required license must be enabled; null entries are skipped, so an empty
		/// or all-null array counts as licensed.
		/// </summary>
		internal bool IsLicensed(Framework.License.LicenseManager licenseManager)
		{
			for (int i = 0; i < requiredLicenses.Length; i++)
			{
				LicensedFunction license = requiredLicenses[i];
				if (license == null)
					continue;

				if (!licenseManager.IsEnabled(license))
					return false;
			}
			return true;
		}

		internal TypeIdentifier TypeId
		{
			get { return typeId; }
		}

		internal bool IsUserCreateable
		{
			get { return isUserCreateable; }
		}

		internal Type DataTransformationType
		{
			get
			{
				return dataTransformationType;
			}
		}

		internal string DisplayName
		{
			get
			{
				return TypeId.DisplayName;
			}
		}

		internal string Description
		{
			get
			{
				return TypeId.Description;
			}
		}

		/// <summary>
		/// Visible by default; subclasses override this to hide themselves, as the data function
		/// factory does when offline.
		/// </summary>
		internal virtual bool IsVisible(IServiceProvider serviceProvider)
		{
			return true;
		}
	}

	internal abstract class DataTransformationFactory<T> : DataTransformationFactory
		where T : DataTransformation
	{
		/// <summary>
		/// This overload always marks the factory as user-creatable.
		/// </summary>
		internal DataTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, typeof(T), true, requiredLicenses)
		{
		}

		internal DataTransformationFactory(TypeIdentifier typeId, bool isUserCreateable, params LicensedFunction[] requiredLicenses)
			: base(typeId, typeof(T), isUserCreateable, requiredLicenses)
		{
		}
	}

	/// <summary>
	/// Works for any transformation type with a public parameterless constructor, making a
	/// dedicated factory class unnecessary.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SimpleTransformationFactory<T> : DataTransformationFactory<T>
		where T : DataTransformation, new()
	{
		public SimpleTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			T t = new T();
			t.TypeId = TypeId;
			return t;
		}
	}

	/// <summary>
	/// Follows the same create-then-stamp-TypeId pattern as SimpleTransformationFactory, written
	/// out for one concrete type; the factories below repeat it.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ExcludeColumnsTransformationFactory : DataTransformationFactory<ExcludeColumnsTransformation>
	{
		public ExcludeColumnsTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			ExcludeColumnsTransformation t = new ExcludeColumnsTransformation();
			t.TypeId = TypeId;
			return t;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class AddCalculatedColumnTransformationFactory : DataTransformationFactory<AddCalculatedColumnTransformation>
	{
		public AddCalculatedColumnTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			AddCalculatedColumnTransformation t = new AddCalculatedColumnTransformation();
			t.TypeId = TypeId;
			return t;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class FilterRowsTransformationFactory : DataTransformationFactory<FilterRowsTransformation>
	{
		public FilterRowsTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			FilterRowsTransformation t = new FilterRowsTransformation();
			t.TypeId = TypeId;
			return t;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ReplaceValueTransformationFactory : DataTransformationFactory<ReplaceValuesTransformation>
	{
		public ReplaceValueTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			ReplaceValuesTransformation t = new ReplaceValuesTransformation();
			t.TypeId = TypeId;
			return t;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ReplaceSpecificValueTransformationFactory : DataTransformationFactory<ReplaceSpecificValueTransformation>
	{
		public ReplaceSpecificValueTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			ReplaceSpecificValueTransformation t = new ReplaceSpecificValueTransformation();
			t.TypeId = TypeId;
			return t;
		}
	}

	[DoNotUseOutsideAssembly]
	internal class ReplaceColumnTransformationFactory : DataTransformationFactory<ReplaceColumnTransformation>
	{
		public ReplaceColumnTransformationFactory(TypeIdentifier typeId, params LicensedFunction[] requiredLicenses)
			: base(typeId, requiredLicenses)
		{
		}

		internal override DataTransformation Create()
		{
			ReplaceColumnTransformation t = new ReplaceColumnTransformation();
			t.TypeId = TypeId;
			return t;
		}
	}
}
