using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Framework.AddIn;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The Job Builder (111) with the automation framework, its tasks and their views (045, 033, 062) as
	/// add-ins: each task added through the Add menu shows its view in the settings box.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class JobBuilderTaskViewTests
	{
		private static IAddIn AddIn(string assembly, string type) =>
			(IAddIn)Activator.CreateInstance(Assembly.Load(assembly).GetType(type, true), true);

		private static T Field<T>(object owner, string name) =>
			(T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

		/// <summary>
		/// Each task view of 062, shown in the settings box of 420×260 for its task, lets the box scroll to
		/// every visible control: the box scrolls over the view's MinimumSize, and each control lies within
		/// it and over no visible sibling.
		/// </summary>
		[Fact]
		public void EachTaskView_ScrollsToEachOfItsControlsInTheSettingsBox()
		{
			IAddIn[] addIns =
			{
				AddIn("Elteno.Dxp.Automation", "Elteno.Dxp.Automation.Framework.FrameworkAddIn"),
				AddIn("Elteno.Dxp.Automation.Tasks", "Elteno.Dxp.Automation.Tasks.BaseTasksAddIn"),
				AddIn("Elteno.Dxp.Automation.Tasks.Views", "Elteno.Dxp.Automation.Tasks.Views.ViewAddIn"),
				AddIn("Elteno.Dxp.Automation.JobBuilder", "Elteno.Dxp.Automation.JobBuilder.JobBuilderToolsAddIn"),
			};
			var faults = new List<string>();
			var shown = new List<string>();
			AnalysisHost.Run(application =>
			{
				Type formType = Assembly.Load("Elteno.Dxp.Automation.JobBuilder").GetType("Elteno.Dxp.Automation.JobBuilder.JobBuilderForm", true);
				using (var form = (Form)Activator.CreateInstance(formType, new object[] { application }))
				{
					form.Show();
					var box = Field<System.Windows.Forms.Panel>(form, "SettingsPanel");
					foreach (ToolStripItem item in Field<ContextMenuStrip>(form, "addButtonContextMenu").Items.Cast<ToolStripItem>().ToList())
					{
						item.PerformClick();
						BaseTasksControl view = box.Controls.OfType<BaseTasksControl>().Single();
						if (view.GetType().Assembly.GetName().Name != "Elteno.Dxp.Automation.Tasks.Views")
							continue;
						shown.Add(view.GetType().Name);
						Assert.Equal(new Size(420, 260), box.Size);
						Assert.Equal(view.MinimumSize, box.AutoScrollMinSize);
						// The box scrolls over the view's MinimumSize, or shows the view whole where it fits.
						var area = new Rectangle(0, 0, Math.Max(view.MinimumSize.Width, box.ClientSize.Width), Math.Max(view.MinimumSize.Height, box.ClientSize.Height));
						List<Control> visible = view.Controls.Cast<Control>().Where(c => c.Visible).ToList();
						foreach (Control control in visible.Where(c => !area.Contains(c.Bounds)))
							faults.Add(item.Text + ": " + control.Name + " " + control.Bounds + " outside " + area);
						for (int i = 0; i < visible.Count; i++)
							for (int j = i + 1; j < visible.Count; j++)
								if (visible[i].Bounds.IntersectsWith(visible[j].Bounds))
									faults.Add(item.Text + ": " + visible[i].Name + " " + visible[i].Bounds + " over " + visible[j].Name + " " + visible[j].Bounds);
					}
				}
			}, addIns);
			Assert.Equal(17, shown.Count);
			Assert.True(faults.Count == 0, string.Join(Environment.NewLine, faults));
		}
	}
}
