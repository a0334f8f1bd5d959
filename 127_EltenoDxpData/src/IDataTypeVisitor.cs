namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Used to implement visitor pattern on all the data types.
	/// </summary>
	internal interface IDataTypeVisitor
	{
		/// <summary>Visits the Undefined datatype.</summary>
		void VisitUndefined();

		/// <summary>Visits the String datatype.</summary>
		void VisitString();

		/// <summary>Visits the Integer datatype.</summary>
		void VisitInteger();

		/// <summary>Visits the real datatype.</summary>
		void VisitReal();

		/// <summary>Visits the date datatype.</summary>
		void VisitDate();

		/// <summary>Visits the DateTime datatype.</summary>
		void VisitDateTime();

		/// <summary>Visits the time datatype.</summary>
		void VisitTime();

		/// <summary>Visits the currency datatype.</summary>
		void VisitCurrency();

		/// <summary>Visits the binary datatype.</summary>
		void VisitBinary();

		/// <summary>Visits the boolean datatype.</summary>
		void VisitBoolean();

		/// <summary>Visits the real datatype.</summary>
		void VisitLongInteger();

		/// <summary>Visits the timespan datatype.</summary>
		void VisitTimeSpan();

		/// <summary>Visits the single floating point datatype.</summary>
		void VisitSingleReal();
	}

	/// <summary>
	/// Used to implement visitor pattern on all the data types.
	/// </summary>
	/// <typeparam name="T">The return type of the visitor.</typeparam>
	internal interface IDataTypeVisitor<T>
	{
		/// <summary>Visits the Undefined datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitUndefined();

		/// <summary>Visits the String datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitString();

		/// <summary>Visits the Integer datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitInteger();

		/// <summary>Visits the real datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitReal();

		/// <summary>Visits the date datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitDate();

		/// <summary>Visits the DateTime datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitDateTime();

		/// <summary>Visits the time datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitTime();

		/// <summary>Visits the currency datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitCurrency();

		/// <summary>Visits the binary datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitBinary();

		/// <summary>Visits the boolean datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitBoolean();

		/// <summary>Visits the real datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitLongInteger();

		/// <summary>Visits the timespan datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitTimeSpan();

		/// <summary>Visits the single floating point datatype.</summary>
		/// <returns>The result of the visitation.</returns>
		T VisitSingleReal();
	}
}
