/*
 * Makes a WinForms control accept file drops from the operating system and hands the accepted
 * files to a caller-supplied opener. Init keeps one modal counter shared by its local handlers.
 * The thread-modal events raise and lower that counter. The drag-over handler uses it, with the
 * form's state and the prevent callback, to decide whether to show a drop effect. The drop handler
 * filters the names and queues the opener on the control's thread, and disposing the control
 * detaches every handler, including the application-wide ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using log4net;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application
{
    /// <summary>
    /// Handler for supporting OS drag and drop.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal static class DragDropHandler
	{
        private static readonly ILog Log = LogManager.GetLogger(typeof(DragDropHandler));

        /// <summary>
        /// Adds drag and drop to any control.
        /// </summary>
        /// <param name="dragDropTarget">The control that the accept dropped objects.</param>
        /// <param name="fileOpener">A delegate for opening files.</param>
        /// <param name="getValidFiles">Function for getting the valid files.</param>
        /// <param name="preventDragAndDrop">Function for whether drag and drop should be prevented.</param>
        public static void Init(Control dragDropTarget, MultipleFileOpener fileOpener, Func<IReadOnlyCollection<string>, IEnumerable<string>> getValidFiles, Func<bool> preventDragAndDrop)
		{
            Robustness.ValidateArgumentNotNull(nameof(dragDropTarget), dragDropTarget);

            Log.Debug("Creating new DragDropHandler");

			// Counts modal loops entered but not yet left; the local handlers capture it, so each
			// Init call has its own counter.
			int modalCount = 0;

			dragDropTarget.AllowDrop = true;
            
            void OnDragOver(object sender, DragEventArgs e)
            {
                // Starts as None so every early return below refuses the drop.
                e.Effect = DragDropEffects.None;
                // While any modal loop runs, only a modal form that owns no other forms may take
                // drops; a control without a form refuses.
                var form = dragDropTarget.FindForm();
                
                // This avoids file drops on other windows than valid 
                if (modalCount > 0 && (form == null || !form.Modal || form.OwnedForms.Length > 0))
                {
                    return;
                }

                if (preventDragAndDrop())
                {
                    return;
                }
                
                var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                // A null opener means no drop effect is ever offered.
                if (fileNames == null || fileNames.Length == 0 || fileOpener == null)
                {
                    return;
                }

                if (TraceLogger.IsTraceEnabled(Log))
                {
                    TraceLogger.Trace(Log, "In OnDragOver with files " + string.Join(", ", fileNames));
                }

                // All is offered only when getValidFiles keeps at least one of the dropped names.
                if (e.Data.GetDataPresent(DataFormats.FileDrop, false) && getValidFiles(fileNames).Any())
                {
                    e.Effect = DragDropEffects.All;
                }
            }
            
			void OnDragDrop(object sender, DragEventArgs e)
			{
                Log.Debug("Entering OnDragDrop");

				try
				{
					var filenames = (string[])e.Data.GetData(DataFormats.FileDrop, false);

					if (Log.IsDebugEnabled)
					{
						Log.Debug("Invoking delegate on parent with filenames " + string.Join("; ", filenames));
					}

					var validFiles = getValidFiles(filenames);

					// BeginInvoke queues the opener on the control's thread without waiting for
					// it; the filtered sequence goes as the delegate's single argument.
					dragDropTarget.BeginInvoke(fileOpener, validFiles);
					dragDropTarget.FindForm()?.Activate();
				}
				catch (System.Runtime.InteropServices.ExternalException ex)
				{
					// Only ExternalException is caught and logged here; other exceptions leave the
					// handler.
					Log.Error("Error in OnDragDrop method.", ex);
				}
			}

            void OnDispose(object sender, EventArgs args)
            {
                Log.Debug("Disposing DragDropHandler");
                
                dragDropTarget.DragOver -= OnDragOver;
                dragDropTarget.DragDrop -= OnDragDrop;
                dragDropTarget.Disposed -= OnDispose;
                
                // These are static application events, so without removal they would keep the
                // closures and the disposed control reachable.
                System.Windows.Forms.Application.EnterThreadModal -= OnEnteringThreadModal;
                System.Windows.Forms.Application.LeaveThreadModal -= OnLeavingThreadModal;
            }
            
            void OnEnteringThreadModal(object sender, EventArgs args)
            {
                // Nested modal loops push the count above one; it returns to zero after each has
                // been left.
                modalCount++;
            }

            void OnLeavingThreadModal(object sender, EventArgs args)
            {
                modalCount--;
            }
            
			// AllowDrop was set above, so the control raises these drag events once the handlers
			// are attached.
			dragDropTarget.DragOver += OnDragOver;
			dragDropTarget.DragDrop += OnDragDrop;
            dragDropTarget.Disposed += OnDispose;
            System.Windows.Forms.Application.EnterThreadModal += OnEnteringThreadModal;
            System.Windows.Forms.Application.LeaveThreadModal += OnLeavingThreadModal;
        }
    }
}
