using System;
using System.Windows.Forms;

using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ExpressionSnippets
{
	/// <summary>
	/// Drop-down list of the axes of a visualization that a snippet expression can run along
	/// (its "AxisName" variable). Picking an axis assigns it to the matched snippet, lets
	/// <see cref="OnAxisChangedCallback"/> fill what depends on the axis, and hands the new
	/// expression to the callback given in <see cref="Invalidate"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AxisNameComboBox : ComboBox
	{
		private const string AxisNameVariable = "AxisName";

		private ExpressionPatternMatch match;

		private Action<AxisExpressionParsed> callback;

		private bool isUpdating;

		/// <summary>
		/// Called with the match and the picked axis name after the axis has been assigned, before
		/// the expression is created; null when the snippet has nothing more to assign.
		/// </summary>
		public Action<ExpressionPatternMatch, string> OnAxisChangedCallback { get; set; }

		/// <summary>
		/// The name of the picked axis, or null when none is picked.
		/// </summary>
		public string SelectedAxisName
		{
			get { return this.SelectedItem as string; }
		}

		/// <summary>
		/// Fills the list with the axes of the visualization and picks the axis the matched
		/// expression runs along.
		/// </summary>
		public void Invalidate(Visualization visualization, IExpressionAdapter adapter, ExpressionPatternMatch match, Action<AxisExpressionParsed> callback)
		{
			this.match = match;
			this.callback = callback;

			this.isUpdating = true;
			try
			{
				this.BeginUpdate();
				this.Items.Clear();
				foreach (string axisName in visualization.GetPreferredAxesForOverExpressions(true))
				{
					this.Items.Add(axisName);
				}

				string currentAxisName;
				if (match.TryGetAxisName(AxisNameVariable, out currentAxisName))
				{
					if (!this.Items.Contains(currentAxisName))
					{
						this.Items.Add(currentAxisName);
					}

					this.SelectedItem = currentAxisName;
				}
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

			string axisName = this.SelectedAxisName;
			if (this.isUpdating || this.match == null || axisName == null)
			{
				return;
			}

			this.match.AssignAxisName(AxisNameVariable, axisName);
			if (this.OnAxisChangedCallback != null)
			{
				this.OnAxisChangedCallback(this.match, axisName);
			}

			if (this.callback != null)
			{
				this.callback(AxisExpressionParsed.Continuous(this.match.CreateExpression()));
			}
		}
	}
}
