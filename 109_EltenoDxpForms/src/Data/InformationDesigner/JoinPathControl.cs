using System;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Lists the joins of an information link, in the order the link holds them, and follows
	/// changes of that list.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class JoinPathControl : UserControl
	{
		private readonly ListBox joinsListBox;
		private CachedInformationLinkElement informationLink;

		/// <summary>
		/// Creates an empty control.
		/// </summary>
		public JoinPathControl()
		{
			joinsListBox = new ListBox();
			joinsListBox.Dock = DockStyle.Fill;
			joinsListBox.IntegralHeight = false;
			Controls.Add(joinsListBox);
		}

		/// <summary>
		/// Shows the joins of the given information link; a link shown before is let go.
		/// </summary>
		public void Initialize(DesignerForm controller, CachedInformationLinkElement informationLink)
		{
			Robustness.ValidateArgumentNotNull("controller", controller);
			if (this.informationLink != null)
			{
				this.informationLink.Joins.ItemsChanged -= JoinsItemsChanged;
			}

			this.informationLink = informationLink;
			if (informationLink != null)
			{
				informationLink.Joins.ItemsChanged += JoinsItemsChanged;
			}

			UpdateJoins();
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing && informationLink != null)
			{
				informationLink.Joins.ItemsChanged -= JoinsItemsChanged;
				informationLink = null;
			}

			base.Dispose(disposing);
		}

		private void JoinsItemsChanged(object sender, EventArgs e)
		{
			UpdateJoins();
		}

		private void UpdateJoins()
		{
			joinsListBox.BeginUpdate();
			joinsListBox.Items.Clear();
			if (informationLink != null)
			{
				foreach (CachedJoinElement join in informationLink.Joins)
				{
					joinsListBox.Items.Add(join.Name);
				}
			}
			joinsListBox.EndUpdate();
		}
	}
}
