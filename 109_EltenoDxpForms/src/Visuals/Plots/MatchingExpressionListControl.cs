/*
 * Shows a list of matched expression pairs in a read-only two-column grid, with a bold header row
 * above each group and a link-style action on rows that can be acted on. Assigning MatchedItems
 * calls UpdateControl, which flattens the items into PresentationItem rows and binds them to the
 * grid. The first column binds each row object itself, so DataGridViewTextOrHeaderCell can paint
 * it as a header, an indented row or red error text. The second column binds an ActionItem, which
 * DataGridViewUserActionCell paints as a link and, for SelectMatch, with a drop-down triangle.
 * Clicking a SelectMatch or Configure link raises MatchedItemClick with the item's position in
 * MatchedItems.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	[ToolboxItem(true)]
	[DoNotUseOutsideAssembly]
	internal class MatchingExpressionListControl : UserControl
	{
		private IContainer components;

		private DataGridView dataGridView1;

		/// <summary>
		/// Rows bound to the grid, in grid row order; because header rows are inserted, a grid row
		/// index is not a MatchedItems index, so use PresentationItem.Index to get back to
		/// MatchedItems.
		/// </summary>
		private List<PresentationItem> items = new List<PresentationItem>();

		public MatchingExpressionListControl()
		{
			InitializeComponent();
			// DataPropertyName "Self" makes each cell's value the whole PresentationItem, which
			// the custom cell's Paint casts and reads; selection colors equal the normal window
			// colors, so selected rows look unselected.
			var expressionColumn = new DataGridViewTextOrHeaderCellColumn()
			{
				DefaultCellStyle =
				{
					Alignment = DataGridViewContentAlignment.MiddleLeft,
					SelectionBackColor = SystemColors.Window,
					SelectionForeColor = SystemColors.WindowText
				},
				DataPropertyName = "Self",
				AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill
			};

			// AllCells sizing asks DataGridViewUserActionCell.GetPreferredSize, which adds room
			// for the drop-down triangle.
			var configurableCellColumn = new DataGridViewActionCellColumn()
			{
				DefaultCellStyle =
				{
					Alignment = DataGridViewContentAlignment.MiddleRight,
					SelectionBackColor = SystemColors.Window
				},
				DataPropertyName = "Action",
				AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells
			};

			// Without this, binding the PresentationItem list would add a column for each of its
			// public properties, such as Text, IsHeader and Index.
			dataGridView1.AutoGenerateColumns = false;

			dataGridView1.BackgroundColor = SystemColors.Window;
			// Column order matters: the click handler treats column index 1 as the action column.
			dataGridView1.Columns.Add(expressionColumn);
			dataGridView1.Columns.Add(configurableCellColumn);
			// Keeps the links one color after they are clicked (set once the column is in its grid,
			// which Mono's link column setters read).
			configurableCellColumn.ActiveLinkColor = configurableCellColumn.LinkColor;
			configurableCellColumn.VisitedLinkColor = configurableCellColumn.LinkColor;

			dataGridView1.CellClick += this.DataGridView1OnCellClick;
			dataGridView1.StandardTab = true;

		    // matchedItems is still null here, so the grid starts bound to an empty row list.
		    this.UpdateControl();
		}

		/// <summary>
		/// Index is the item's position in MatchedItems; Position is the bottom-left corner of the
		/// clicked cell, relative to the grid.
		/// </summary>
		public event EventHandler<MatchedItemClickEventArgs> MatchedItemClick;

		/// <summary>
		/// Only assigning the property rebuilds the rows; adding to or removing from the returned
		/// list leaves the grid unchanged until the property is assigned again.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public List<MatchedItem> MatchedItems
		{
			get { return matchedItems; }
			set
			{
				matchedItems = value;
				this.UpdateControl();
			}
		}

		private List<MatchedItem> matchedItems;

		/// <summary>
		/// Acts only on the action column, and only for rows whose action is SelectMatch or
		/// Configure; clicks on header rows and rows with no action do nothing.
		/// </summary>
		private void DataGridView1OnCellClick(object sender, DataGridViewCellEventArgs dataGridViewCellEventArgs)
		{
			if (dataGridViewCellEventArgs.ColumnIndex == 1)
			{
				PresentationItem item = this.items[dataGridViewCellEventArgs.RowIndex];
				if (item.Action.Action == UserAction.SelectMatch || item.Action.Action == UserAction.Configure)
				{
					Rectangle rect = dataGridView1.GetCellDisplayRectangle(dataGridViewCellEventArgs.ColumnIndex, dataGridViewCellEventArgs.RowIndex,
																		   true);

					// Takes the cell's left edge at its bottom, giving the point just under the
					// clicked link.
					Point topLeft = new Point(rect.Left, rect.Bottom);
					var args = new MatchedItemClickEventArgs(item.Index, topLeft);
					this.OnMatchedItemClick(args);
				}
			}
		}

		private void OnMatchedItemClick(MatchedItemClickEventArgs arg)
		{
			if (this.MatchedItemClick != null)
			{
				this.MatchedItemClick(this, arg);
			}
		}

		/// <summary>
		/// A new header row starts whenever MainExpression or MainTableName differs from the first
		/// item of the current group. Only consecutive items are grouped: items A, A, B, A in the
		/// same table produce header A, A, A, header B, B, header A, A, which is seven rows. A
		/// header row carries the same index as the item that follows it.
		/// </summary>
		private void UpdateControl()
		{
			// Builds a fresh list each time and rebinds it, rather than editing the list the grid
			// is already bound to.
			this.items = new List<PresentationItem>();
			MatchedItem lastParent = null;
			if (matchedItems != null)
			{
				for (int i = 0; i < matchedItems.Count; i++)
				{
					MatchedItem item = matchedItems[i];
					if (lastParent == null ||
						lastParent.MatchedExpression.MainExpression != item.MatchedExpression.MainExpression ||
						lastParent.MatchedExpression.MainTableName != item.MatchedExpression.MainTableName)
					{
						lastParent = item;
						items.Add(new PresentationItem(item, isHeader: true, itemIndex: i));
					}

					items.Add(new PresentationItem(item, isHeader: false, itemIndex: i));
				}
			}

			// When MatchedItems is null, the grid is bound to an empty list and shows no rows.
			dataGridView1.DataSource = items;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			DataGridViewCellStyle rowHeadersStyle = new DataGridViewCellStyle();
			this.dataGridView1 = new DataGridView();
			((ISupportInitialize)this.dataGridView1).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView1
			// 
			this.dataGridView1.AllowUserToAddRows = false;
			this.dataGridView1.AllowUserToDeleteRows = false;
			this.dataGridView1.AllowUserToResizeColumns = false;
			this.dataGridView1.AllowUserToResizeRows = false;
			this.dataGridView1.BorderStyle = BorderStyle.None;
			this.dataGridView1.CellBorderStyle = DataGridViewCellBorderStyle.None;
			this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.ColumnHeadersVisible = false;
			this.dataGridView1.Dock = DockStyle.Fill;
			this.dataGridView1.Location = new Point(0, 0);
			this.dataGridView1.MultiSelect = false;
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.ReadOnly = true;
			rowHeadersStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
			rowHeadersStyle.BackColor = SystemColors.Control;
			rowHeadersStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			rowHeadersStyle.ForeColor = SystemColors.WindowText;
			rowHeadersStyle.SelectionBackColor = SystemColors.Control;
			rowHeadersStyle.SelectionForeColor = SystemColors.WindowText;
			rowHeadersStyle.WrapMode = DataGridViewTriState.True;
			this.dataGridView1.RowHeadersDefaultCellStyle = rowHeadersStyle;
			this.dataGridView1.RowHeadersVisible = false;
			this.dataGridView1.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView1.Size = new Size(150, 150);
			this.dataGridView1.TabIndex = 1;
			// 
			// MatchingExpressionListControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.dataGridView1);
			this.Name = "MatchingExpressionListControl";
			((ISupportInitialize)this.dataGridView1).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// None produces empty link text, so the action cell is blank.
		/// </summary>
		private enum UserAction
		{
			None,
			SelectMatch,
			Configure
		}

		/// <summary>
		/// One grid row, either a group header or a matched item. Its public properties are read by
		/// the column binding and by the custom cells' painting.
		/// </summary>
		private sealed class PresentationItem
		{
			private readonly bool isHeader;
			private readonly MatchedItem matchedItem;
			private readonly int itemIndex;


			public PresentationItem(MatchedItem matchedItem, bool isHeader, int itemIndex)
			{
				this.matchedItem = matchedItem;
				this.isHeader = isHeader;
				this.itemIndex = itemIndex;
			}

			public string Text
			{
				get { return this.GetDescription(); }
			}

			public bool IsHeader
			{
				get { return isHeader; }
			}

			public ActionItem Action
			{
				// Builds a new ActionItem from the current item state on each read.
				get { return new ActionItem(this.GetUserAction()); }
			}

			public int Index
			{
				get { return itemIndex; }
			}

			/// <summary>
			/// A non-header row whose secondary expression is null or empty is painted in red.
			/// </summary>
			public bool IndicateError
			{
				get { return !IsHeader && string.IsNullOrEmpty(this.matchedItem.MatchedExpression.SecondaryExpression); }
			}

			/// <summary>
			/// Lets the text column's DataPropertyName bind the row object itself rather than one
			/// of its properties.
			/// </summary>
			public PresentationItem Self
			{
				get { return this; }
			}

			public override string ToString()
			{
				return this.Text;
			}

			/// <summary>
			/// A header row shows the main expression. An item row shows the secondary expression,
			/// or, when that is null or whitespace, a message: NoMatchInDataTable filled with the
			/// secondary table name if the item can be matched, otherwise
			/// MultipleTablesCantBeMatched.
			/// </summary>
			private string GetDescription()
			{
				if (this.isHeader)
				{
					return this.matchedItem.MainExpressionPresentation;
				}
				else
				{
					if (string.IsNullOrWhiteSpace(this.matchedItem.MatchedExpression.SecondaryExpression))
					{
						return this.matchedItem.CanBeMatched
							? Localization.Format(Resources.NoMatchInDataTable, this.matchedItem.MatchedExpression.SecondaryTableName)
							: Resources.MultipleTablesCantBeMatched;
					}
					else
					{
						return this.matchedItem.SecondaryExpressionPresentation;
					}
				}
			}

			/// <summary>
			/// Configure is checked last and so wins over SelectMatch. For example, an item with
			/// other matchings, an empty secondary expression and CanBeMatched true gets Configure.
			/// Header rows always get None.
			/// </summary>
			private UserAction GetUserAction()
			{
				UserAction action = UserAction.None;
				if (!this.isHeader)
				{
					if (this.matchedItem.HasOtherMatchings)
					{
						action = UserAction.SelectMatch;
					}

					if (string.IsNullOrEmpty(this.matchedItem.MatchedExpression.SecondaryExpression) && this.matchedItem.CanBeMatched)
					{
						action = UserAction.Configure;
					}
				}

				return action;
			}
		}

		public sealed class DataGridViewActionCellColumn : DataGridViewLinkColumn
		{
			public DataGridViewActionCellColumn()
			{
				this.CellTemplate = new DataGridViewUserActionCell();
			}
		}

		public sealed class DataGridViewTextOrHeaderCellColumn : DataGridViewColumn
		{
			public DataGridViewTextOrHeaderCellColumn()
			{
				this.CellTemplate = new DataGridViewTextOrHeaderCell();
			}
		}

		/// <summary>
		/// Expects the cell value to be the row's PresentationItem, and paints that item's Text
		/// instead of the bound value.
		/// </summary>
		public class DataGridViewTextOrHeaderCell : DataGridViewTextBoxCell
		{
			protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
										  DataGridViewElementStates cellState,
										  object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
										  DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
			{
				PresentationItem item = (PresentationItem)value;
				formattedValue = item.Text;
				// Fills the whole cell first, because non-header rows are passed to base.Paint
				// shifted 5 px right, and the strip on the left would otherwise not be painted.
				using (var brush = new SolidBrush(cellStyle.BackColor))
				{
					graphics.FillRectangle(brush, cellBounds);
				}

				if (item.IsHeader)
				{
					cellStyle.Font = new Font(cellStyle.Font, FontStyle.Bold);
					cellStyle.Alignment = DataGridViewContentAlignment.BottomLeft;
				}
				else
				{
					// Indents item rows under their bold header.
					cellBounds.X += 5;
				}

				if (item.IndicateError)
				{
					cellStyle.ForeColor = Color.Red;
					cellStyle.SelectionForeColor = Color.Red;
				}

				base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText,
						   cellStyle, advancedBorderStyle, paintParts);
			}
		}

		/// <summary>
		/// Link cell that reserves a DrawWidth-wide strip at its right edge and draws a drop-down
		/// triangle there for SelectMatch actions.
		/// </summary>
		public class DataGridViewUserActionCell : DataGridViewLinkCell
		{
			/// <summary>
			/// Triangle geometry: for a 22 px high cell, the triangle starts 11 px from the right
			/// edge and is 7 px wide, runs from 7 px below the top for a height of 22 - 7 - 6 = 9
			/// px, and has its apex 3 px into its width.
			/// </summary>
			private const int BottomMargin = 6;
			private const int LeftMargin = -4;
			private const int RightMargin = 4;
			private const int TopMargin = 7;
			private const int DrawWidth = 7;
			private const int DropDownWidth = 7;

			protected override Size GetPreferredSize(Graphics graphics, DataGridViewCellStyle cellStyle, int rowIndex, Size constraintSize)
			{
				// Every action cell is widened by DrawWidth, whether or not it draws a triangle,
				// so the AllCells column always has room for one.
				Size superSize = base.GetPreferredSize(graphics, cellStyle, rowIndex, constraintSize);
				var preferredSize = new Size(superSize.Width + DrawWidth, superSize.Height);
				return preferredSize;
			}

			protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState,
										  object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle,
										  DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
			{
				bool drawDropDown = false;
				var actionItem = (ActionItem)value;
				// The rightmost DrawWidth pixels of the cell.
				var buttonBounds = new Rectangle(cellBounds.Right - DrawWidth, cellBounds.Y, DrawWidth, cellBounds.Height);
				if (actionItem.Action == UserAction.SelectMatch)
				{
					drawDropDown = true;
					// Narrows the link area so the link text does not run into the triangle strip.
					cellBounds = new Rectangle(cellBounds.X, cellBounds.Y, cellBounds.Width - buttonBounds.Width, cellBounds.Height);
				}

				// Passes the localized action text as both the value and the formatted value, so
				// the link shows that text rather than the ActionItem object.
				var text = actionItem.ToString();
				base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, text, text, errorText,
						   cellStyle, advancedBorderStyle, paintParts);

				if (drawDropDown)
				{
					// LeftMargin is negative, so the triangle starts 4 px to the left of the
					// strip, inside the link area.
					var triangleBounds = new Rectangle(buttonBounds.X + LeftMargin, buttonBounds.Y + TopMargin, DropDownWidth,
													   buttonBounds.Height - TopMargin - BottomMargin);
					using (var brush = new SolidBrush(SystemColors.Window))
					{
						// Clears the strip, which base.Paint did not cover because the bounds were
						// narrowed.
						graphics.FillRectangle(brush, buttonBounds);
					}

					var points = new Point[3];
					points[0] = new Point(triangleBounds.X, triangleBounds.Y);
					points[1] = new Point(triangleBounds.X + triangleBounds.Width, triangleBounds.Y);
					points[2] = new Point(triangleBounds.X + triangleBounds.Width/2, triangleBounds.Y + triangleBounds.Height);

					graphics.SmoothingMode = SmoothingMode.HighQuality;
					// Fills the triangle with the cell's link color, so it matches the link text.
					using (var brush = new SolidBrush(LinkColor))
					{
						graphics.FillPolygon(brush, points);
					}
				}
			}
		}

		public class MatchedItemClickEventArgs : EventArgs
		{
			private readonly int itemIndex;
			private readonly Point position;

			public MatchedItemClickEventArgs(int itemIndex, Point position)
			{
				this.itemIndex = itemIndex;
				this.position = position;
			}

			public int Index
			{
				get { return itemIndex; }
			}

			public Point Position
			{
				get { return position; }
			}
		}

		private class ActionItem
		{
			private readonly UserAction action;

			public ActionItem(UserAction action)
			{
				this.action = action;
			}

			public UserAction Action
			{
				get { return action; }
			}

			public override string ToString()
			{
				string actionString = string.Empty;
				switch (this.Action)
				{
					case UserAction.SelectMatch:
						actionString = Resources.MatchingExpressionListSelectMatchButton;
						break;
					case UserAction.Configure:
						actionString = Resources.MatchingExpressionListConfigureButton;
						break;
					case UserAction.None:
						break;
				}

				// Turns a null resource string into empty text.
				actionString = actionString ?? string.Empty;
				return actionString;
			}
		}

		/// <summary>
		/// Pairs a MatchedExpression with two flags supplied by the caller: whether other matchings
		/// exist and whether the item can be matched at all.
		/// </summary>
		public class MatchedItem
		{
			private readonly bool hasOtherMatchings;
			private readonly bool canBeMatched;

			private readonly MatchedExpression matchedExpression;

			public MatchedItem(MatchedExpression matchedExpression, bool hasOtherMatchings, bool canBeMatched)
			{
				this.matchedExpression = matchedExpression;
				this.hasOtherMatchings = hasOtherMatchings;
				this.canBeMatched = canBeMatched;
			}

			public string MainExpressionPresentation
			{
				get { return GetDescription(this.matchedExpression.GetMainExpression(), this.matchedExpression.MainTableName); }
			}

			public string SecondaryExpressionPresentation
			{
				get { return GetDescription(this.matchedExpression.GetSecondaryExpression(), this.matchedExpression.SecondaryTableName); }
			}

			public bool HasOtherMatchings
			{
				get { return this.hasOtherMatchings; }
			}

			public bool CanBeMatched
			{
				get { return this.canBeMatched; }
			}

			public MatchedExpression MatchedExpression
			{
				get { return this.matchedExpression; }
			}

			/// <summary>
			/// For a valid expression that is a simple column, the result is the table name and
			/// column name joined by a dot, for example "T.C". For any other valid expression, and
			/// for any invalid one, the result is the raw expression text.
			/// </summary>
			private static string GetDescription(ColumnExpressionParsed expression, string dataTableName)
			{
				string descriptionText;
				if (expression.IsValid)
				{
					descriptionText = expression.IsSimpleColumn ? dataTableName + "." + expression.FirstColumnName : expression.Expression;
				}
				else
				{
					descriptionText = expression.Expression;
				}

				return descriptionText;
			}
		}
	}
}
