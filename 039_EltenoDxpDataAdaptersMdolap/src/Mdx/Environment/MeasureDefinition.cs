using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment
{
	/// <summary>
	/// Metadata definition of OLAP cube measures.
	/// </summary>
	/// <seealso cref="MdxEntity" />
	internal abstract class MeasureDefinition : MdxEntity
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MeasureDefinition"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="dataType">The data type.</param>
		/// <param name="measureType">Type of the measure.</param>
		protected MeasureDefinition(string uniqueName, string caption, DataValueType dataType, MeasureType measureType)
			: base(uniqueName, caption, dataType)
		{
			// Marks a measure as stored or calculated; it is set only here.
			MeasureType = measureType;
		}

		/// <summary>
		/// Gets the type of the measure.
		/// </summary>
		public MeasureType MeasureType { get; private set; }
	}
}
