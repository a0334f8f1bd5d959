using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Forms.Components;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The virtual tree view of the filter and prompt dialogs, when its model is taken away.
	/// </summary>
	public class VirtualTreeViewModelTests
	{
		private sealed class ListModel : VirtualTreeViewModel
		{
			public void Show(params string[] texts)
			{
				ViewNodes = texts.Select(text => new VirtualTreeViewNode { Text = text }).ToList();
			}
		}

		/// <summary>
		/// A model that changes after the view has let it go no longer reaches the view, which has
		/// no model left to read.
		/// </summary>
		[Fact]
		public void ModelSetToNull_OldModelUpdates_ViewIsLeftAlone()
		{
			var model = new ListModel();
			model.Show("East", "West");
			using (var view = new VirtualTreeView())
			{
				view.Model = model;
				view.Model = null;

				model.Show("East", "West", "North");

				Assert.Null(view.Model);
			}
		}
	}
}
