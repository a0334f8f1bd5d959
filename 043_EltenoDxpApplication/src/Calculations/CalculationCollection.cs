namespace Elteno.Dxp.Application.Calculations
{
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using Utilities = Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// Represents a collection of <see cref="Calculation"/> objects.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	public sealed class CalculationCollection : DocumentNodeListBase<Calculation>, IPlotDataModelUndoHackTriggerProvider
	{
		[DoNotUseOutsideAssembly]
		internal CalculationCollection()
		{
		}

		#region public methods

		/// <summary>
		/// Adds a new calculation.
		/// </summary>
		/// <typeparam name="TCalculation">The type of calculation to add.</typeparam>
		/// <returns>The newly added <see cref="Calculation"/> object.</returns>
		/// <exception cref="InvalidOperationException">If no factory for the requested type is known.</exception>
		[ApiVersion("2.0")]
		public TCalculation AddNew<TCalculation>() where TCalculation : Calculation
		{
			// The lookup compares the exact CLR type, so a factory registered for a base or
			// derived calculation type does not satisfy this request.
			CalculationFactory calculationFactory = this.Context.GetService<CalculationRegistry>().Lookup(typeof(TCalculation));
			if (calculationFactory == null)
			{
				throw new InvalidOperationException(Utilities.Localization.Format("No factory with the for the type {0} is known.", typeof(TCalculation)));
			}

			// The matched factory's CalculationType is TCalculation, so the created object is
			// expected to have that type; a factory whose Create returns something else fails this
			// cast with InvalidCastException.
			return (TCalculation)AddInternal(calculationFactory);
		}

		/// <summary>
		/// Adds a new calculation.
		/// </summary>
		/// <param name="typeId">The type id of the calculation to add.</param>
		/// <returns>The newly added <see cref="Calculation"/> object.</returns>
		/// <exception cref="InvalidOperationException">If no factory for the requested type is known.</exception>
		[ApiVersion("2.0")]
		public Calculation AddNew(TypeIdentifier typeId)
		{
			CalculationFactory calculationFactory = this.Context.GetService<CalculationRegistry>().Lookup(typeId);
			if (calculationFactory == null)
			{
				throw new InvalidOperationException(Utilities.Localization.Format("No factory with the id {0} is known.", typeId.Name));
			}

			return AddInternal(calculationFactory);
		}

		/// <summary>
		/// Searches the calculation collection for calculations of a specific type.
		/// </summary>
		/// <typeparam name="TCalculation">The type of calculation to search for.</typeparam>
		/// <returns>A list of all calculations of the specified type.</returns>
		[ApiVersion("2.0")]
		public IEnumerable<TCalculation> FindCalculations<TCalculation>() where TCalculation : Calculation
		{
			IEnumerable<Calculation> calcs = this.FindCalculations(typeof(TCalculation));
			IList<TCalculation> calculations = new List<TCalculation>();

			foreach (Calculation calc in calcs)
			{
				// The cast cannot fail because FindCalculations(Type) returns only items whose
				// runtime type equals typeof(TCalculation).
				calculations.Add((TCalculation)calc);
			}
			return calculations;
		}

		/// <summary>
		/// Searches the calculation collection for calculations of a specific type.
		/// </summary>
		/// <param name="typeId">Identifier of a calculation type to search for.</param>
		/// <returns>A list of all calculations of the specified type.</returns>
		[ApiVersion("2.0")]
		public IEnumerable<Calculation> FindCalculations(TypeIdentifier typeId)
		{
			Robustness.ValidateArgumentNotNull("typeId", typeId);
			
			CalculationFactory calculationFactory = this.Context.GetService<CalculationRegistry>().Lookup(typeId);
			if (calculationFactory == null)
			{
				// An unknown type id gives an empty list rather than an exception, unlike AddNew,
				// which throws for the same case.
				IEnumerable<Calculation> calculations = new List<Calculation>();
				return calculations;
			}

			return this.FindCalculations(calculationFactory.CalculationType);
		}

		/// <summary>
		/// Searches the calculation collection for calculations of a specific type.
		/// </summary>
		/// <param name="calculationType">The type of the calculation to search for.</param>
		/// <returns>A list of all calculations of the specified type.</returns>
		[ApiVersion("2.0")]
		public IEnumerable<Calculation> FindCalculations(Type calculationType)
		{
			Robustness.ValidateArgumentNotNull("calculationType", calculationType);

			IList<Calculation> calculations = new List<Calculation>();
			foreach (Calculation calculation in this)
			{
				// This is an exact runtime type match, so instances of subclasses of
				// calculationType are not returned.
				if (calculation.GetType() == calculationType)
				{
					calculations.Add(calculation);
				}
			}
			return calculations;
		}

		/// <summary>
		/// Checks whether a calculation exists in this collection.
		/// </summary>
		/// <param name="calculationName">The name of the calculation to search for.</param>
		/// <returns>True if the calculation exists, else false.</returns>
		[ApiVersion("2.0")]
		public bool Contains(string calculationName)
		{
			Robustness.ValidateArgumentNotNull("calculationName", calculationName);
		   	Calculation output;
			return TryGetCalculation(calculationName,out output);
		}

		/// <summary>
		/// Gets a calculation based on the input name
		/// </summary>
		/// <param name="calculationName">The calculation name</param>
		/// <param name="calculation">The output calculation</param>
		/// <returns>True if the calculation exists, otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool TryGetCalculation(string calculationName, out Calculation calculation)
		{
			Robustness.ValidateArgumentNotNull("calculationName", calculationName);
			foreach (Calculation possibleMatch in this)
			{
				// string.Equals is ordinal and case-sensitive. If several calculations share a
				// name, the first one in collection order wins.
				if (possibleMatch.Name.Equals(calculationName))
				{
					calculation = possibleMatch;
					return true;
				}
			}
			calculation = null;
			return false;
		}

		/// <summary>
		/// Removes a calculation.
		/// </summary>
		/// <param name="calculation">The calculation to remove.</param>
		/// <returns>True if the calculation was removed, else false.</returns>
		[ApiVersion("2.0")]
		public new bool Remove(Calculation calculation)
		{
			// A calculation that is not in this collection gives false instead of an exception,
			// and its results are left untouched.
			if (!this.Contains(calculation))
			{
				return false;
			}
			else
			{
				// Results are cleared while the calculation is still a member of the collection,
				// before InternalRemove detaches it.
				calculation.ClearResults();
				return this.InternalRemove(calculation);
			}
		}

		#endregion

		#region helper methods

		private Calculation AddInternal(CalculationFactory factory)
		{
			Robustness.ValidateArgumentNotNull("factory", factory);

			// Create may throw InvalidOperationException when the calculation type has no
			// parameterless constructor. In that case nothing has been added.
			Calculation newRevalentCalculator = factory.Create();
			this.InternalAdd(newRevalentCalculator);
			return newRevalentCalculator;
		}

		#endregion

		#region Serialization Constructor

		private CalculationCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		#region method GetObjectData

		/// <summary>
		/// Gets the object data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#region inner class PropertyNames

		/// <summary>
		/// The property names defined by the CalculationCollection class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public new abstract class PropertyNames : DocumentNodeListBase<Calculation>.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		#endregion

		#region IPlotDataModelUndoHackTriggerProvider Members

		/// <summary>
		/// The trigger fires on changes to the Items property, which covers additions and removals.
		/// </summary>
		Trigger IPlotDataModelUndoHackTriggerProvider.GetPlotDataModelUndoHackTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Items);
		}

		#endregion

		#endregion
	}
}
