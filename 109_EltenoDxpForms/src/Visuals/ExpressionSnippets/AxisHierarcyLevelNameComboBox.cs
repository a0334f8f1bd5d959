using System;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	/// <summary>
	/// Drop-down list of the levels that a snippet expression can navigate along its axis (its
	/// "LevelName" variable): the axis's own level (0), then the levels of the axis hierarchy by
	/// name. Picking one assigns it to the matched snippet and hands the new expression to the
	/// callback given in <see cref="Invalidate"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AxisHierarcyLevelNameComboBox : ComboBox
	{
		private const string AxisNameVariable = "AxisName";

		private const string LevelNameVariable = "LevelName";

		private ExpressionPatternMatch match;

		private Action<AxisExpressionParsed> callback;

		private bool isUpdating;

		/// <summary>
		/// Fills the list with the levels of the axis the matched expression runs along and picks
		/// the level it navigates.
		/// </summary>
		public void Invalidate(Visualization visualization, ExpressionPatternMatch match, Action<AxisExpressionParsed> callback)
		{
			this.match = match;
			this.callback = callback;

			this.isUpdating = true;
			try
			{
				this.BeginUpdate();
				this.Items.Clear();
				this.Items.Add(new LevelItem("(Axis level)", null));

				string axisName;
				if (match.TryGetAxisName(AxisNameVariable, out axisName))
				{
					IDataAxis axis = visualization.GetAxes().FirstOrDefault(a => a.Name == axisName);
					if (axis != null && axis.PlotExpressionParsed.IsValid)
					{
						foreach (AxisExpressionParsed level in axis.PlotExpressionParsed.AxisExpressions)
						{
							string levelName = level.GetDisplayName();
							this.Items.Add(new LevelItem(levelName, levelName));
						}
					}
				}

				string currentLevelName;
				LevelItem current = null;
				if (match.TryGetConstant(LevelNameVariable, out currentLevelName))
				{
					current = this.Items.Cast<LevelItem>().FirstOrDefault(item => string.Equals(item.LevelName, currentLevelName, StringComparison.OrdinalIgnoreCase));
					if (current == null)
					{
						current = new LevelItem(currentLevelName, currentLevelName);
						this.Items.Add(current);
					}
				}

				this.SelectedItem = current ?? this.Items[0];
			}
			finally
			{
				this.EndUpdate();
				this.isUpdating = false;
			}
		}

		/// <summary/>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			base.OnSelectedIndexChanged(e);

			LevelItem item = this.SelectedItem as LevelItem;
			if (this.isUpdating || this.match == null || item == null)
			{
				return;
			}

			if (item.LevelName == null)
			{
				this.match.AssignValue<int>(LevelNameVariable, 0);
			}
			else
			{
				this.match.AssignValue<string>(LevelNameVariable, item.LevelName);
			}

			if (this.callback != null)
			{
				this.callback(AxisExpressionParsed.Continuous(this.match.CreateExpression()));
			}
		}

		/// <summary>
		/// A level in the list: its display name and the level name assigned, null for the axis level.
		/// </summary>
		private sealed class LevelItem
		{
			public LevelItem(string displayName, string levelName)
			{
				this.DisplayName = displayName;
				this.LevelName = levelName;
			}

			public string DisplayName { get; }

			public string LevelName { get; }
		}
	}
}
