using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Newtonsoft.Json;
using DataColumn = Elteno.Dxp.Data.DataColumn;
using DataTable = Elteno.Dxp.Data.DataTable;

namespace Elteno.Dxp.Forms.Components
{
	/// <summary>
	/// Puts data tables and data columns into drag data and reads them back, and hands drag events
	/// to the nearest <see cref="IHierarchicalDropTarget"/> in a control's parent chain.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class DragDropHelper
	{
		private const string DataTablesFormat = "Elteno.DataTables";

		private const string DataColumnsFormat = "Elteno.DataColumns";

		/// <summary>
		/// The drop target that last accepted a drag; it is told when the drag leaves.
		/// </summary>
		private static IHierarchicalDropTarget currentTarget;

		/// <summary>
		/// Like <see cref="IDataObject.GetDataPresent(Type)"/>, but answers false instead of throwing
		/// when the data cannot be read (for example data offered by another process).
		/// </summary>
		public static bool SafeGetDataPresent(this IDataObject data, Type format)
		{
			if (data == null || format == null)
			{
				return false;
			}
			try
			{
				return data.GetDataPresent(format);
			}
			catch (COMException)
			{
				return false;
			}
			catch (OutOfMemoryException)
			{
				return false;
			}
		}

		/// <summary>
		/// Puts one data table into the drag data.
		/// </summary>
		public static void SetDataTable(DataObject data, DataTable table)
		{
			Robustness.ValidateArgumentNotNull("data", data);
			data.SetData(DataTablesFormat, new[] { table });
		}

		/// <summary>
		/// Gets the data tables of the drag data, or null when it holds none.
		/// </summary>
		public static IList<DataTable> GetDataTables(IDataObject data)
		{
			return GetArray<DataTable>(data, DataTablesFormat);
		}

		/// <summary>
		/// Puts data columns into the drag data.
		/// </summary>
		public static void SetDataColumns(DataObject data, IEnumerable<DataColumn> columns)
		{
			Robustness.ValidateArgumentNotNull("data", data);
			data.SetData(DataColumnsFormat, columns.ToArray());
		}

		/// <summary>
		/// Tells whether the drag data holds data columns.
		/// </summary>
		public static bool ContainsDataColumns(this IDataObject data)
		{
			IList<DataColumn> columns = GetDataColumns(data);
			return columns != null && columns.Count > 0;
		}

		/// <summary>
		/// Gets the data columns of the drag data, or null when it holds none.
		/// </summary>
		public static IList<DataColumn> GetDataColumns(this IDataObject data)
		{
			return GetArray<DataColumn>(data, DataColumnsFormat);
		}

		/// <summary>
		/// Tells whether the drag data holds expressions (<see cref="ClipboardFormats.Expressions"/>).
		/// </summary>
		public static bool ContainsExpressions(this IDataObject data)
		{
			return GetExpressions(data).Any();
		}

		/// <summary>
		/// Gets the expression texts of the drag data: the JSON array of strings stored under
		/// <see cref="ClipboardFormats.Expressions"/>. None when the data holds no expressions.
		/// </summary>
		public static IEnumerable<string> GetExpressions(this IDataObject data)
		{
			string json = null;
			try
			{
				if (data != null && data.GetDataPresent(ClipboardFormats.Expressions))
				{
					json = data.GetData(ClipboardFormats.Expressions) as string;
				}
			}
			catch (COMException)
			{
				json = null;
			}
			if (string.IsNullOrEmpty(json))
			{
				return Enumerable.Empty<string>();
			}
			try
			{
				return JsonConvert.DeserializeObject<string[]>(json) ?? new string[0];
			}
			catch (JsonException)
			{
				return Enumerable.Empty<string>();
			}
		}

		/// <summary>
		/// Puts the expression texts into the drag data as the JSON array of strings that
		/// <see cref="GetExpressions"/> reads, under <see cref="ClipboardFormats.Expressions"/>.
		/// </summary>
		public static void SetExpressions(this DataObject data, IEnumerable<string> expressions)
		{
			data.SetData(ClipboardFormats.Expressions, JsonConvert.SerializeObject(expressions.ToArray()));
		}

		/// <summary>
		/// Offers the drag to the control and then to its parents; the first
		/// <see cref="IHierarchicalDropTarget"/> that accepts it sets the effect. With none, the effect
		/// is none.
		/// </summary>
		public static void DispatchDragOver(Control control, DragEventArgs e)
		{
			IHierarchicalDropTarget target = FindTarget(control, e);
			if (target != currentTarget && currentTarget != null)
			{
				currentTarget.DragLeave(control, e);
			}
			currentTarget = target;
			if (target == null)
			{
				e.Effect = DragDropEffects.None;
			}
		}

		/// <summary>
		/// Tells the drop target that last accepted the drag that it has left.
		/// </summary>
		public static void DispatchDragLeave(Control control, EventArgs e)
		{
			IHierarchicalDropTarget target = currentTarget;
			currentTarget = null;
			if (target != null)
			{
				target.DragLeave(control, e);
			}
		}

		/// <summary>
		/// Drops onto the first <see cref="IHierarchicalDropTarget"/>, from the control up its parents,
		/// that accepts the drop.
		/// </summary>
		public static void DispatchDragDrop(Control control, DragEventArgs e)
		{
			currentTarget = null;
			IHierarchicalDropTarget target = FindTarget(control, e);
			if (target != null)
			{
				target.PerformDrop(e);
			}
		}

		private static IHierarchicalDropTarget FindTarget(Control control, DragEventArgs e)
		{
			for (Control c = control; c != null; c = c.Parent)
			{
				if (c is IHierarchicalDropTarget target && target.AcceptsDrop(e))
				{
					return target;
				}
			}
			return null;
		}

		private static IList<T> GetArray<T>(IDataObject data, string format)
		{
			try
			{
				if (data == null || !data.GetDataPresent(format))
				{
					return null;
				}
				return data.GetData(format) as T[];
			}
			catch (COMException)
			{
				return null;
			}
		}
	}
}
