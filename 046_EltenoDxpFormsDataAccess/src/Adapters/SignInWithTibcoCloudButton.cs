/*
 * A user control that works as an image button. A picture box shows one of four images, chosen by
 * whether the control is enabled, focused or pressed. A click on the picture box, or Return while
 * the control is focused, is raised again as this control's own Click. The focus, enabled and
 * mouse handlers each set the image again, and OnLoad sets the first one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Data.Access.Properties;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.Access.Adapters
{
	[DataAccessApi]
	public class SignInWithTibcoCloudButton : UserControl
	{
		public SignInWithTibcoCloudButton()
		{
			this.InitializeComponent();

			// Forwarding the picture box click makes it raise this control's Click event, which is
			// the event the dialog subscribes to.
			this.buttonPictureBox.Click += this.OnClick;
		}

		/// <summary>
		/// The tool tip text is attached to the child picture box rather than to the control
		/// itself.
		/// </summary>
		public string ToolTip
		{
			get
			{
				return this.toolTip.GetToolTip(this.buttonPictureBox);
			}

			set
			{
				this.toolTip.SetToolTip(this.buttonPictureBox, value);
			}
		}

		private Image NormalOrFocusImage
		{
			get
			{
				// Only meaningful while enabled: a focused control shows the focus image,
				// otherwise the normal one.
				return this.Focused ? this.focusImage : this.normalImage;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The four images are disposed together with the control, so nothing may draw them
				// after disposal.
				this.components?.Dispose();

				this.normalImage.Dispose();
				this.disabledImage.Dispose();
				this.focusImage.Dispose();
				this.mouseDownImage.Dispose();
			}

			base.Dispose(disposing);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			this.buttonPictureBox.Cursor = this.Cursor;
			// The first image reflects the Enabled and Focused state at load. Later changes come
			// only through the focus, enabled and mouse handlers.
			this.buttonPictureBox.Image = this.Enabled ? this.NormalOrFocusImage : this.disabledImage;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Return is handled only while focused. Returning true marks the key as processed, so
			// the form does not also act on it.
			if (this.Focused && keyData == Keys.Return)
			{
				this.OnClick(this, EventArgs.Empty);
				return true;
			}

			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void OnClick(object sender, EventArgs e)
		{
			this.InvokeOnClick(this, e);
		}

		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			this.buttonPictureBox.Image = this.mouseDownImage;
		}

		private void OnMouseUp(object sender, MouseEventArgs e)
		{
			// On release the image is picked from the current state, so a control that gained
			// focus meanwhile shows the focus image.
			this.buttonPictureBox.Image = this.Enabled ? this.NormalOrFocusImage : this.disabledImage;
		}

		private void OnGotFocus(object sender, EventArgs e)
		{
			// The focus handlers choose the image directly rather than through NormalOrFocusImage,
			// since the new focus state is known here.
			this.buttonPictureBox.Image = this.Enabled ? this.focusImage : this.disabledImage;
		}

		private void OnLostFocus(object sender, EventArgs e)
		{
			this.buttonPictureBox.Image = this.Enabled ? this.normalImage : this.disabledImage;
		}

		private void OnEnabledChanged(object sender, EventArgs e)
		{
			this.buttonPictureBox.Image = this.Enabled ? this.NormalOrFocusImage : this.disabledImage;
		}

		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SignInWithTibcoCloudButton));
			this.buttonPictureBox = new PictureBox();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			((ISupportInitialize)this.buttonPictureBox).BeginInit();
			this.SuspendLayout();
			// 
			// buttonPictureBox
			// 
			this.buttonPictureBox.Cursor = Cursors.Default;
			resources.ApplyResources(this.buttonPictureBox, "buttonPictureBox");
			this.buttonPictureBox.Name = "buttonPictureBox";
			this.buttonPictureBox.TabStop = false;
			this.buttonPictureBox.MouseDown += this.OnMouseDown;
			this.buttonPictureBox.MouseUp += this.OnMouseUp;
			// 
			// SignInWithTibcoCloudButton
			// 
			this.Controls.Add(this.buttonPictureBox);
			this.Cursor = Cursors.Default;
			this.Name = "SignInWithTibcoCloudButton";
			resources.ApplyResources(this, "$this");
			this.EnabledChanged += this.OnEnabledChanged;
			this.GotFocus += this.OnGotFocus;
			this.LostFocus += this.OnLostFocus;
			((ISupportInitialize)this.buttonPictureBox).EndInit();
			this.ResumeLayout(false);
		}

		private IContainer components;
		private PictureBox buttonPictureBox;
		private System.Windows.Forms.ToolTip toolTip;

		private readonly Image normalImage = Resources.SignInWithTibcoCloudDefault249x50;
		private readonly Image disabledImage = Resources.SignInWithTibcoCloudDisabled249x50;
		private readonly Image focusImage = Resources.SignInWithTibcoCloudFocus249x50;
		private readonly Image mouseDownImage = Resources.SignInWithTibcoCloudDefault249x50;
	}
}
