using System.Windows.Forms;

using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.JobBuilder
{
	/// <summary>
	/// Settings view for a known task that has no view of its own: its public settings are edited
	/// in a property grid, and every change is saved to the task and reported to the job.
	/// </summary>
	internal class DefaultJobSettingsControl : BaseTasksControl
	{
		private readonly Task model;
		private readonly PropertyGrid propertyGrid;

		public DefaultJobSettingsControl(Task model)
		{
			Robustness.ValidateArgumentNotNull("model", model);
			this.model = model;

			this.propertyGrid = new PropertyGrid
			{
				Dock = DockStyle.Fill,
				ToolbarVisible = false,
				HelpVisible = true,
				PropertySort = PropertySort.Alphabetical,
				Name = "propertyGrid"
			};
			this.Controls.Add(this.propertyGrid);
			this.Name = "DefaultJobSettingsControl";
		}

		/// <summary>
		/// Shows the task's current settings.
		/// </summary>
		protected override void UpdateControlsCore()
		{
			this.propertyGrid.SelectedObject = this.model;
		}

		protected override void AddEventsCore()
		{
			this.propertyGrid.PropertyValueChanged += this.PropertyGridPropertyValueChanged;
		}

		protected override void RemoveEventsCore()
		{
			this.propertyGrid.PropertyValueChanged -= this.PropertyGridPropertyValueChanged;
		}

		/// <summary>
		/// The grid has already written the value into the task, so only the change is reported.
		/// </summary>
		private void PropertyGridPropertyValueChanged(object s, PropertyValueChangedEventArgs e)
		{
			SaveChangesAndNotify(this.model, m => { });
		}
	}
}
