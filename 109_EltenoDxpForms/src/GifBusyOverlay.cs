using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms
{
    /// <summary>
    /// Show a busy overlay with a gif on top of the specified form.
    /// The screen will not be updated so the gif will not move but stay in the first frame.
    /// The size and position of the overlay remains the same as the form even if it is resized or moved.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class GifBusyOverlay : IDisposable
    {
        private readonly Form parentForm;
        private OverlayForm overlay;

        /// <summary>
        /// Create a new overlay without starting it
        /// </summary>
        /// <param name="parentForm">Form to show the overlay on. Note that this form should not be sized to enable the overlay to work correctly.</param>
        public GifBusyOverlay(Form parentForm)
        {
            Robustness.ValidateArgumentNotNull("parentForm", parentForm);
            this.parentForm = parentForm;
        }

        /// <summary>
        /// Hide and dispose the overlay
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing first keeps the parent from calling back into an overlay that is
            // already disposed. Disposing twice is harmless because the overlay is then null.
            parentForm.Disposed -= OnParentDisposed;
            overlay?.Close();
            overlay?.Dispose();
            overlay = null;
        }

        /// <summary>
        /// Start the busy overlay. Once started you must call <see cref="Dispose"/> to dispose it.
        /// </summary>
        public void Show()
        {
            if (overlay != null)
            {
                // Only one overlay per instance is allowed; a new instance is needed after
                // Dispose.
                throw ExceptionHelper.InvalidOperation("Attempt to call Show twice");
            }
            overlay = new OverlayForm();
            // Bounds are copied before the overlay is shown so that it appears directly over the
            // parent.
            overlay.SynchronizeBoundsWith(parentForm);
            parentForm.Disposed += OnParentDisposed;

            // With the parent as owner, the overlay stays above the parent and is not shown as a
            // separate window.
            overlay.Show(parentForm);
        }

        /// <summary>
        /// The overlay removes itself when its parent is being disposed.        
        /// </summary>
        private void OnParentDisposed(object sender, EventArgs e)
        {
            Dispose();
        }
        
		// A custom form just containing the gif to show.
		private class OverlayForm : Form
		{
			public OverlayForm()
			{
                ShowInTaskbar = false;
				ShowIcon = false;
				FormBorderStyle = FormBorderStyle.None;
				StartPosition = FormStartPosition.Manual;

				// A clone keeps the shared resource image out of the picture box, so disposing the
				// overlay does not dispose the shared image.
				Image image = (Image)Resources.GifBusyOverlay.Clone();

			    PictureBox pictureBox = new PictureBox
			    {
			        Image = image,
			        SizeMode = PictureBoxSizeMode.CenterImage,
			        BorderStyle = BorderStyle.None,
			        Dock = DockStyle.Fill
			    };
			    Controls.Add(pictureBox);
			}

			protected override void OnLoad(EventArgs e)
			{
				base.OnLoad(e);
				// A white background is set on load so that the area around the centered gif
				// covers the parent's contents.
				BackColor = Color.White;
			}
		}
	}
}
