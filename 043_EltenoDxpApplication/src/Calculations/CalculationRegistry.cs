/*
 * Keeps calculation factories in a list and finds them either by the calculation type they produce
 * or by their type identifier. Register rejects a factory when an equal factory, the same produced
 * type or an equal identifier is already present, so either lookup matches at most one factory.
 */
namespace Elteno.Dxp.Application.Calculations
{
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections.Generic;

	internal sealed class CalculationRegistry
	{
		private readonly List<CalculationFactory> calculationFactories;
		
		[DoNotUseOutsideAssembly]
		internal CalculationRegistry()
		{
			this.calculationFactories = new List<CalculationFactory>();
		}

		internal void Register(CalculationFactory factory)
		{
			Robustness.ValidateArgumentNotNull("factory", factory);

			// Uses the factories' own equality, so registering the same instance twice fails here.
			if (this.calculationFactories.Contains(factory))
			{
				throw new ArgumentException(Localization.FormatInvariant("A factory of type {0} is already registered.", factory.GetType()));
			}
			// Types are compared exactly, so a factory producing a subclass of an already
			// registered calculation type is still accepted.
			if (this.Lookup(factory.CalculationType) != null)
			{
				throw new ArgumentException(Localization.FormatInvariant("A factory producing the type {0} is already registered.", factory.CalculationType));
			}
			if (this.Lookup(factory.TypeIdentifier) != null)
			{
				throw new ArgumentException(Localization.FormatInvariant("A factory with the type id {0} is already registered.", factory.TypeIdentifier.Name));
			}
			this.calculationFactories.Add(factory);
		}

		/// <summary>
		/// Linear scan that returns null when no factory produces exactly this type.
		/// </summary>
		public CalculationFactory Lookup(Type calculationType)
		{
			foreach (CalculationFactory calculationFactory in calculationFactories)
			{
				if (calculationFactory.CalculationType == calculationType)
				{
					return calculationFactory;
				}
			}
			return null;
		}

		public CalculationFactory Lookup(TypeIdentifier typeIdentifier)
		{
			Robustness.ValidateArgumentNotNull("typeIdentifier", typeIdentifier);
			// List.Find returns null when nothing matches, which callers treat as an unknown type.
			return this.calculationFactories.Find((CalculationFactory f) => typeIdentifier.Equals(f.TypeIdentifier));
		}
	}
}
