namespace Elteno.Dxp.Framework.Recommendation;

using System;

/// <summary>
/// The recommendation being computed on the current thread, if any. Licence usage made while a
/// recommendation runs is not logged.
/// </summary>
internal sealed class RecommendationContext
{
	/// <summary>
	/// ThreadStatic makes each thread see its own current recommendation, and it starts as null on
	/// new threads.
	/// </summary>
	[ThreadStatic]
	private static RecommendationContext? current;

	public static RecommendationContext? CurrentContext => current;
}
