using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Tells a <see cref="SelectSinglePropertyDialog"/> which document properties it offers and
	/// what is done with the one the user picks.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class SelectSinglePropertyDialogAdapter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SelectSinglePropertyDialogAdapter"/> class.
		/// </summary>
		/// <param name="dataManager">The data manager whose document properties are offered.</param>
		/// <param name="allowListValued">True when list-valued properties are offered too.</param>
		/// <param name="dataType">The data type of the properties offered.</param>
		protected SelectSinglePropertyDialogAdapter(DataManager dataManager, bool allowListValued, DataType dataType)
		{
			this.DataManager = dataManager;
			this.AllowListValued = allowListValued;
			this.DataType = dataType;
		}

		/// <summary>
		/// Gets the data manager whose document properties are offered.
		/// </summary>
		public DataManager DataManager { get; }

		/// <summary>
		/// Gets a value indicating whether list-valued properties are offered.
		/// </summary>
		public bool AllowListValued { get; }

		/// <summary>
		/// Gets the data type of the properties offered.
		/// </summary>
		public DataType DataType { get; }

		/// <summary>
		/// Gets the document properties of the data type, by name.
		/// </summary>
		public virtual IEnumerable<IDataProperty> GetProperties()
		{
			return this.DataManager.Properties.GetProperties(DataPropertyClass.Document)
				.Where(property => property.DataType == this.DataType && (this.AllowListValued || !property.IsListValued))
				.OrderBy(property => property.Name)
				.Cast<IDataProperty>();
		}

		/// <summary>
		/// Uses the property picked; false with a message for the user when it cannot be used.
		/// </summary>
		public abstract bool TryApply(IDataProperty dataProperty, out string errorMessage);
	}
}
