using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
	/// <summary>
	/// Information about either the current panel (for panels based trellising),
	/// or the current row/column/page (for rows/columns based trellising).
	/// </summary>
	[DoNotUseOutsideAssembly]
	[Serializable]
    [PersistenceVersion(3, 0)]
    internal sealed class TrellisPanelInfo: ISerializable
	{
		/// <exclude/>
		public TrellisPanelInfo(int panelId)
		{
			// In Panels mode the row, column and page ids stay 0. In RowsColumns mode panelId
			// stays 0.
			this.trellisMode = TrellisMode.Panels;
			this.panelId = panelId;
		}

		/// <exclude/>
		public TrellisPanelInfo(int columnId, int rowId, int pageId)
		{
			this.trellisMode = TrellisMode.RowsColumns;
			this.columnId = columnId;
			this.rowId = rowId;
			this.pageId = pageId;
		}

		private readonly TrellisMode trellisMode;
		private readonly int panelId;
		private readonly int rowId;
		private readonly int columnId;
		private readonly int pageId;

		/// <summary>
		/// Gets the trellis mode.
		/// </summary>
		public TrellisMode TrellisMode { get { return trellisMode; } }

		/// <summary>
		/// Gets the panel id.
		/// </summary>
		public int PanelId { get { return panelId; } }

		/// <summary>
		/// Gets the row id.
		/// </summary>
		public int RowId { get { return rowId; } }

		/// <summary>
		/// Gets the column id.
		/// </summary>
		public int ColumnId { get { return columnId; } }

		/// <summary>
		/// Gets the page id.
		/// </summary>
		public int PageId { get { return pageId; } }

		#region Equals and GetHashCode

		/// <exclude/>
		public override bool Equals(object obj)
		{
			if (obj == null || this.GetType() != obj.GetType())
			{
				return false;
			}
			TrellisPanelInfo value = (TrellisPanelInfo)obj;
			// Every field is compared, including the mode.
			return this.TrellisMode == value.TrellisMode && this.PanelId == value.PanelId && this.RowId == value.RowId && this.ColumnId == value.ColumnId && this.PageId == value.PageId;
		}

		/// <exclude/>
		public override int GetHashCode()
		{
			// The mode is left out of the hash, so both modes can collide, and Equals then tells
			// them apart. For example, panel 1 gives 17+23=40.
			return (this.panelId * 17) + (this.rowId * 19) + this.columnId + 23 + (this.pageId * 29);
		}

		#endregion

        #region Serialization

	    private TrellisPanelInfo(SerializationInfo info, StreamingContext context)
	    {
	        trellisMode = (TrellisMode) info.GetValue("TrellisMode", typeof(TrellisMode));
            panelId = info.GetInt32("PanelId");
            rowId = info.GetInt32("RowId");
            columnId = info.GetInt32("ColumnId");
            pageId = info.GetInt32("PageId");
	    }

        /// <exclude/>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
	    {
	        // The key names must match the deserialization constructor exactly.
	        info.AddValue("TrellisMode", trellisMode);
	        info.AddValue("PanelId", panelId);
	        info.AddValue("RowId", rowId);
	        info.AddValue("ColumnId", columnId);
	        info.AddValue("PageId", pageId);
	    }

	    #endregion
	}
}
