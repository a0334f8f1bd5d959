/*
 * Describes the content placed on an export sheet: each element has a non-null Box, and the
 * generic form keeps a snapshot of a document node from which it builds a new web view on demand.
 * A lock serializes cloning and disposal of that snapshot; once disposed, creating a view throws
 * ObjectDisposedException.
 */
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Web.Export
{
	[Internal.DoNotUseOutsideAssembly]
	internal abstract class ExportSheetElement
	{
		private readonly Box box;

		protected ExportSheetElement(Box box)
		{
			Robustness.ValidateArgumentNotNull("box", box);
			this.box = box;
		}

		public Box Box { get { return this.box; } }

		public abstract IWebView CreateView();
	}

	[Internal.DoNotUseOutsideAssembly]
	internal abstract class ExportSheetElement<T> : ExportSheetElement, IDisposable
		where T : DocumentNode
	{
		private DisposeTracker disposeTracker;
		private Snapshot<T> snapshot;

		private readonly object snapshotLock = new object();

		protected ExportSheetElement(Snapshot<T> snapshot, Box box)
			: base(box)
		{
			Robustness.ValidateArgumentNotNull("snapshot", snapshot);
			this.snapshot = snapshot;
			this.disposeTracker = DisposeTrackerLog<ExportSheetElement<T>>.CreateDisposeTracker();
		}

		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref this.disposeTracker);
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposing flag is not consulted; the snapshot is disposed and set to null, so
		/// repeated calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			lock (this.snapshotLock)
			{
				if (this.snapshot != null)
				{
					this.snapshot.Dispose();
					this.snapshot = null;
				}
			}
		}

		/// <summary>
		/// Each view is built from its own clone of the snapshot, read inside Read and disposed
		/// when this method returns, so the stored snapshot itself is only cloned here.
		/// </summary>
		public override IWebView CreateView()
		{
			using (var snapshotClone = this.CloneSnapshot())
			{
				IWebView view = null;
				snapshotClone.Read(node => { view = this.CreateSheetContentView(node); });
				return view;
			}
		}

		protected abstract IWebView CreateSheetContentView(T model);

		protected Snapshot<T> CloneSnapshot()
		{
			lock (this.snapshotLock)
			{
				if (this.snapshot == null)
				{
					throw new ObjectDisposedException("The snapshot has been disposed.");
				}

				return this.snapshot.Clone();
			}
		}
	}
}
