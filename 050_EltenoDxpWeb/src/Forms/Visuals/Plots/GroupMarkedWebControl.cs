/*
 * Drives the dialog that creates a group from marked values. ShowDialog builds a GroupMarkedModel
 * under a progress indicator, summarises each column's marked unique values, and opens the browser
 * dialog with them. The browser then calls back with PerformGrouping, carrying a column index and
 * a group name, or with DialogClosed. The model lives in a field between ShowDialog and these
 * callbacks. It is dropped when the dialog closes or when grouping turns out to be unavailable.
 */
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
	/// <summary>
	/// Control that allows user to create set from markings.
	/// </summary>
	[Internal.DoNotUseOutsideAssembly]
	internal class GroupMarkedWebControl : WebControlBase
	{
		private readonly Visualization visualization;
		/// <summary>
		/// Set by ShowDialog and read by PerformGrouping. It is cleared on DialogClosed or when
		/// grouping is unavailable.
		/// </summary>
		private GroupMarkedModel? groupMarkedModel;

		internal GroupMarkedWebControl(Visualization visualization)
		{
			this.visualization = visualization;
		}
		
		internal bool Enabled => GroupMarkedModel.IsEnabled(this.visualization);

		internal bool IsVisible => GroupMarkedModel.IsVisible(this.visualization);
        
		protected override bool IsScriptNode => true;

		internal void ShowDialog()
		{
			var progressService = this.GetService<ProgressService>();

			try
			{
				progressService.ExecuteWithProgress(GroupMarkedModel.MenuTextWeb,
					WebControlResources.GroupFromMarked_RetrievingProgressDescription, () =>
					{
						this.groupMarkedModel = new GroupMarkedModel(this.visualization);
					});
			}
			catch (ProgressCanceledException)
			{
				// A cancelled retrieval shows no dialog and leaves the field unchanged.
				return;
			}

			var columnJsonBundles = new List<JsonBundle>();
			// Columns, IncludeNulls, Items and the column key into AxisConfigurations are used as
			// parallel data indexed by i.
			for (var i = 0; i < this.groupMarkedModel.Columns.Count; i++)
			{
				var includeEmptyItem = this.groupMarkedModel.IncludeNulls[i];
				var uniqueItems = this.groupMarkedModel.Items[i];
				// Example: 7 unique items plus nulls gives the first 5 joined, then the "and more"
				// text with 7-5+1=3. Three items plus nulls gives "a, b, c, " followed by the null
				// text. Zero items plus nulls gives only the null text.
				var middle = String.Join(", ", uniqueItems.Take(5)) + (uniqueItems.Count > 5 ? Localization.Format(WebControlResources.GroupMarked_andMoreFormatString, uniqueItems.Count - 5 + (includeEmptyItem ? 1 : 0)) : includeEmptyItem ? (uniqueItems.Count > 0 ? ", " : string.Empty) + WebControlResources.GroupMarkedNullValueText : string.Empty);
				// Lists the display name of the First element of each axis configuration pair that
				// uses this column.
				var usedBy = String.Join(", ", this.groupMarkedModel.AxisConfigurations[this.groupMarkedModel.Columns[i]].Select(p => p.First.DisplayName));
				var jsonBundle = new JsonBundle();
				jsonBundle["text"] = this.groupMarkedModel.Columns[i];
				jsonBundle["labels"] = middle;
				jsonBundle["usedBy"] = usedBy;
				columnJsonBundles.Add(jsonBundle);
			}
			// The column summaries go to the script as a JSON array, together with this control's
			// id for callbacks.
			this.EnqueueScript("ShowGroupingDialog", sb => sb.AppendFormat("Elteno.Visuals.GroupFromMarked.show('{0}',{1});", this.Id, JsonSerializer.Serialize(columnJsonBundles)));
		}

		/// <inheritdoc/>
		protected override bool ApplyActionCore(string callbackIdentifier, string? arguments)
		{
			/*
			 * arguments will contain several options sent by the java script.
			 * In current implementation only index and group are set for the create set operation.
            */
			if ("PerformGrouping".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// Arguments are assumed non-null for this callback. The index defaults to 0 when
				// it is absent.
				var image = JsonBundle.Deserialize(arguments!);
				var index = image.GetInt("index", 0);
				var groupName = image.GetString("groupName", null)!;
				bool nameUsed;
				// Grouping is refused if no model was built or if the visualization no longer
				// allows it: the dialog is closed, the user is warned, and the callback still
				// counts as handled.
				if (this.groupMarkedModel == null || !GroupMarkedModel.IsEnabled(this.visualization))
				{
					this.groupMarkedModel = null;
					this.EnqueueScript("GroupingIsUnavailable", sb => sb.AppendFormat("Elteno.Visuals.GroupFromMarked.close('{0}');", Id));
					this.GetService<NotificationService>().AddWarningNotification(WebControlResources.GroupMarkedWebControl_Group_from_marking_was_unsuccessful, StringExtensions.Printf(WebControlResources.GroupMarkedWebControl_Creating_group_from_marking_was_unsuccessful__please_try_again, groupName));
					return true;
				}
				try
				{
					// Reset before the progress run because the lambda assigns it. A cancelled run
					// skips both scripts below.
					nameUsed = false;
					this.GetService<ProgressService>().ExecuteWithProgress(GroupMarkedModel.MenuTextWeb,
						WebControlResources.GroupFromMarked_GroupingProgressDescription, () =>
						{
							// A false result from TryGroup is taken to mean the group name is
							// already in use.
							nameUsed = !this.groupMarkedModel.TryGroup(index, groupName);
						});
					if (!nameUsed)
					{
						this.EnqueueScript("GroupingDone", sb => sb.AppendFormat("Elteno.Visuals.GroupFromMarked.close('{0}');", Id));
					}
					else
					{
						// The dialog is not closed; the script is told that the name is taken, so
						// another name can be sent.
						this.EnqueueScript("GroupingNameUsed", sb => sb.AppendFormat("Elteno.Visuals.GroupFromMarked.nameUsed('{0}');", Id));
					}
				}
				catch (ProgressCanceledException)
				{
					// Do nothing
				}
				// Reported as handled even when the progress run was cancelled.
				return true;
			}

			if ("DialogClosed".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				this.groupMarkedModel = null;
				return true;
			}
			
			// Every other callback goes to the base handler.
			return base.ApplyActionCore(callbackIdentifier, arguments);
		}
	}
}
