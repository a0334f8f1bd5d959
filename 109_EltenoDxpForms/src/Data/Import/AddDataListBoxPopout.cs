/*
 * Hosts an AddDataListBox that fills a popout form tied to an owner and kept on top. The list box
 * is anchored on all sides so it resizes with the form, and it is added to components so Dispose
 * releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application;

namespace Elteno.Dxp.Forms.Data.Import
{
	class AddDataListBoxPopout : PopoutForm
	{
		private IContainer components;
		private AddDataListBox addDataListBox;

		public AddDataListBoxPopout(IList<AddDataListBoxItem> items, Func<string, IList<AddDataListBoxItem>> searchDelegate, Form owner) : base(owner)
		{
			InitializeComponent(items, searchDelegate);
			TopMost = true;
		}

		/// <summary>
		/// For the designer only!!
		/// </summary>
		public AddDataListBoxPopout()
		{
			InitializeComponent(new List<AddDataListBoxItem>(), null);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent(IList<AddDataListBoxItem> items, Func<string, IList<AddDataListBoxItem>> searchDelegate)
		{
			components = new Container();
			addDataListBox = new AddDataListBox(items, searchDelegate);
			components.Add(addDataListBox);
			SuspendLayout();

			addDataListBox.Location = new Point(0, 0);
			addDataListBox.Margin = new Padding(0);
			addDataListBox.MinimumSize = new Size(50, 50);
			addDataListBox.Name = "addDataListBox";
			addDataListBox.Size = new Size(Width, Height);
			addDataListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			addDataListBox.TabIndex = 0;

			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(300, 300);
			Controls.Add(addDataListBox);
			Name = "AddDataListBoxPopout";
			Text = "AddDataListBoxPopout";
			ResumeLayout(false);
		}
	}
}
