using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Defines known calculation type identifiers.
	/// </summary>
	[ApiVersion("2.0")]
	public sealed class CalculationTypeIdentifiers : TypeIdentifiers
	{
		/// <summary>
		/// Private constructor, since this class only holds static identifiers.
		/// </summary>
		private CalculationTypeIdentifiers()
		{
		}
		
		/// <summary>
		/// The identifier of a Elteno Data Relationships calculation.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier DataRelationships = CreateEltenoTypeIdentifier("Elteno.DataRelationships", Resources.DataRelationshipsDisplayName);
		
		/// <summary>
		/// The identifier of a Elteno K-Means calculation.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier KMeansClustering = CreateEltenoTypeIdentifier("Elteno.KMeansClustering", Resources.KMeansTool_DisplayName);

		/// <summary>
		/// The identifier of a Elteno Line Similarity calculation.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier LineSimilarity = CreateEltenoTypeIdentifier("Elteno.LineSimilarity", Resources.LineSimilarityTool_DisplayName);

		/// <summary>
		/// The identifier of a Stand-in calculation.
		/// </summary>
		[ApiVersion("2.0")]
		public static readonly TypeIdentifier StandIn = CreateEltenoTypeIdentifier("Elteno.CalculationStandIn", "Calcualtion Stand-in");
	}
}
