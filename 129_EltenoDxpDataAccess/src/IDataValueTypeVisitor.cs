/*
 * Two visitor contracts with one method for each of the twelve data value types. The first only
 * acts on the type it is dispatched to; the generic one returns a T from whichever method the
 * visited type selects.
 */
namespace Elteno.Dxp.Data.Access {
	/// <summary>
	/// Pattern match-like construct.
	/// </summary>
	internal interface IDataValueTypeVisitor {
		void VisitBinary();
		void VisitBool();
		void VisitDate();
		void VisitDateTime();
		void VisitDecimal();
		void VisitDouble();
		void VisitFloat();
		void VisitInt();
		void VisitLong();
		void VisitString();
		void VisitTime();
		void VisitTimeSpan();
	}


	/// <summary>
	/// Pattern match-like construct.
	/// </summary>
	internal interface IDataValueTypeVisitor<T> {
		T VisitBinary();
		T VisitBool();
		T VisitDate();
		T VisitDateTime();
		T VisitDecimal();
		T VisitDouble();
		T VisitFloat();
		T VisitInt();
		T VisitLong();
		T VisitString();
		T VisitTime();
		T VisitTimeSpan();
	}
}
