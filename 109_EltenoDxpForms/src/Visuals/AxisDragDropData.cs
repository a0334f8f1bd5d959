using System;
using Elteno.Dxp.Application.ExpressionAdapter;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// The data to carry with the 'drag and drop' that happens between two AxisExpressionButtons. Since both controls are from DAPI we don't support 
	/// third party dragging for these two.
	/// </summary>
	/// <remarks>This class is internal to DAPI and its interface may change at any time, without pre-notification.
	/// Please do not use this class directly since that may lead to instability.</remarks>
	[Serializable]
	[Internal.DoNotUseOutsideAssembly]
	internal class AxisDragDropData
	{
		/// <summary>
		/// The adapter and index are not serialized, so a copy made by serialization carries the
		/// default values null and 0, not the originals.
		/// </summary>
		[NonSerialized]
		private IExpressionAdapter expressionAdapter;
		[NonSerialized]
		private int index;

		/// <summary>
		/// Initializes a new instance of <see cref="AxisDragDropData"/>.
		/// </summary>
		/// <param name="expressionAdapter">The expression adapter the data is coming from.</param>
		/// <param name="index">The index to use.</param>
		public AxisDragDropData(IExpressionAdapter expressionAdapter, int index)
		{
			this.expressionAdapter = expressionAdapter;
			this.index = index;
		}

		/// <summary>
		/// The expression adapter the data is coming from.
		/// </summary>
		public IExpressionAdapter ExpressionAdapter
		{
			get { return expressionAdapter; }
		}

		/// <summary>
		/// The index of the data.
		/// </summary>
		public int Index
		{
			get { return index; }
		}

		/// <summary>
		/// Clears the internal data.
		/// </summary>
		public void Clear()
		{
			expressionAdapter = null;
			// The value -1 marks cleared data, which is distinct from any valid index of 0 or
			// above.
			index = -1;
		}
	}
}
