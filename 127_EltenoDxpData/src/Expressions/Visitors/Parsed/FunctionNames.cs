/*
 * Collects the navigation function names as compile-time constants, each equal to an invariant
 * resource string, so they can be used in switch cases and attribute arguments.
 */
namespace Elteno.Dxp.Data.Expressions.Visitors.Parsed
{
	/// <summary>
	/// The names of the navigation methods that over expressions use, as the parser sees them.
	/// </summary>
	internal static class FunctionNames
	{
		/// <summary>
		/// Because these are const, their values are copied into every caller at compile time, so
		/// changing a resource string needs those callers rebuilt.
		/// </summary>
		public const string Parent = InvariantResources.ParentMethod_Name;
		public const string Previous = InvariantResources.PreviousMethod_Name;
		public const string Next = InvariantResources.NextMethod_Name;
		public const string All = InvariantResources.AllMethod_Name;
		public const string AllPrevious = InvariantResources.AllPreviousMethod_Name;
		public const string AllNext = InvariantResources.AllNextMethod_Name;
		public const string ParallelPeriod = InvariantResources.ParallelPeriodMethod_Name;
		public const string LastPeriods = InvariantResources.LastPeriodsMethod_Name;
		public const string NextPeriod = InvariantResources.NextPeriodMethod_Name;
		public const string PreviousPeriod = InvariantResources.PreviousPeriodMethod_Name;
		public const string Intersect = InvariantResources.IntersectMethod_Name;
		/// <summary>
		/// NavigatePeriod takes the navigate method's resource string, so here the constant's name
		/// and its text differ.
		/// </summary>
		public const string NavigatePeriod = InvariantResources.NavigateMethod_Name;
		public const string FirstNode = InvariantResources.FirstNodeMethod_Name;
		public const string LastNode = InvariantResources.LastNodeMethod_Name;
	}
}
