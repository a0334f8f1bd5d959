namespace Elteno.Dxp.Application.Calculations
{
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.License;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;

	/// <summary>
	/// The CalculationFactory is an abstract class used for all factories that are used to create
	/// calculations.
	/// </summary>
	[ApiVersion("2.0")]
	public abstract class CalculationFactory
	{
		private readonly TypeIdentifier typeId;
		private readonly LicensedFunction requiredLicense;

		internal abstract Type CalculationType
		{
			[DoNotUseOutsideAssembly]
			get;
		}

		[DoNotUseOutsideAssembly]
		internal abstract Calculation Create();

		internal TypeIdentifier TypeIdentifier
		{
			get { return this.typeId; }
		}

		[DoNotUseOutsideAssembly]
		internal CalculationFactory(TypeIdentifier typeId)
			: this(typeId, null)
		{
		}

		[DoNotUseOutsideAssembly]
		internal CalculationFactory(TypeIdentifier typeId, LicensedFunction requiredLicense)
		{
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			this.typeId = typeId;

			if (requiredLicense == null)
			{
				// A missing license is replaced by AlwaysEnabled, so IsLicensed always has a
				// non-null function to pass to the license manager.
				this.requiredLicense = License.Functions.AlwaysEnabled;
			}
			else
			{
				this.requiredLicense = requiredLicense;
			}
		}

		/// <summary>
		/// Returns if this calculation is licensed based on the <see cref="LicenseManager"/>
		/// </summary>
		/// <param name="licenseManager">The license manager</param>
		/// <returns>true/false</returns>
		[DoNotUseOutsideAssembly]
		internal virtual bool IsLicensed(LicenseManager licenseManager)
		{
			Robustness.ValidateArgumentNotNull("licenseManager", licenseManager);
			return licenseManager.IsEnabled(this.requiredLicense);
		}
	}

	/// <summary>
	/// A generic variant of the <see cref="CalculationFactory"/>.
	/// </summary>
	/// <typeparam name="TCalculation">The type of calculation.</typeparam>
	[ApiVersion("2.0")]
	public class CalculationFactory<TCalculation> : CalculationFactory where TCalculation : Calculation
	{
		internal override Type CalculationType
		{
			get
			{
				return typeof (TCalculation);
			}
		}

		[DoNotUseOutsideAssembly]
		internal CalculationFactory(TypeIdentifier typeId)
			: base(typeId)
		{
		}

		[DoNotUseOutsideAssembly]
		internal CalculationFactory(TypeIdentifier typeId, LicensedFunction requiredLicense)
			: base(typeId, requiredLicense)
		{
		}

		[DoNotUseOutsideAssembly]
		internal override Calculation Create()
		{
			// Non-public constructors are included, so a calculation type can hide its
			// parameterless constructor from callers and still be created by its factory.
			var ci = typeof (TCalculation).GetConstructor(
				System.Reflection.BindingFlags.Instance |
				System.Reflection.BindingFlags.Public |
				System.Reflection.BindingFlags.NonPublic,
				null, // Binder
				Type.EmptyTypes, // No arguments
				null); // No modifiers

			if (ci != null)
			{
				// Invoke wraps any exception thrown by the constructor in a
				// TargetInvocationException.
				return (Calculation)(TCalculation)ci.Invoke(null);
			}
			else
			{
				// The exception message names the full type name to identify which calculation
				// class lacks a parameterless constructor.
				throw new InvalidOperationException(Localization.Format("No empty constructor found for \"{0}\".",
				                                                        typeof (TCalculation).FullName));
			}
		}
	}
}
