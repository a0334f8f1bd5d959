using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Class representing a property dialog.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Use this class when you wish to replace the default property dialog behavior with a custom dialog.
	/// </para>
	/// </remarks>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "'Visual' is a well known type.")]
	internal sealed class PropertyDialog : Component
	{
		#region Construction

		/// <summary>
		/// Initializes an instance of <see cref="PropertyDialog"/>.
		/// </summary>
		public PropertyDialog()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyDialog"/> class.
		/// </summary>
		/// <param name="model">The model for which this auxilliary model is being defined.</param>
		public PropertyDialog(DocumentNode model)
		{
			// The model is fixed for the lifetime of the dialog. The parameterless constructor
			// leaves it null.
			this.model = model;
		}
		#endregion

		#region Type
		/// <summary> 
		/// Cleans up resources being used. 
		/// </summary>
		/// <param name="disposing"><c>true</c> if restoring managed resources; <c>false</c> if only finalizing unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// The finally block makes sure base.Dispose runs even if disposing the view or the
			// icon throws.
			try
			{
				if (disposing)
				{
					// Dispose of the dialogView
					if (propertyDialogView != null)
					{
						if (!propertyDialogView.IsDisposed)
						{
							propertyDialogView.Dispose();
						}

						// Disposing the view raises its Disposed event, whose handler unhooks the
						// events and clears this field. This assignment also covers a view that
						// was already disposed.
						propertyDialogView = null;
					}
					// The dialog owns its icon. It disposes the icon here and in the Icon setter,
					// so callers must not dispose or share an icon they assign.
					if (this.icon != null)
					{
						this.icon.Dispose();
						this.icon = null;
					}
				}

			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		#endregion

		#region Fields
		private readonly DocumentNode model;
		private PropertyDialogView propertyDialogView;
		private string title;
		private Icon icon;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the model to configure using this property dialog.
		/// </summary>
		public DocumentNode Model
		{
			get { return this.model; }
		}

		/// <summary>
		/// Gets or sets the title of the property dialog.
		/// </summary>
		public String Title
		{
			get { return this.title; }
			set
			{
				this.title = value;
				// A title set before the view exists is applied in CreateView. Afterwards it is
				// pushed to the live view.
				if (propertyDialogView != null)
				{
					propertyDialogView.Text = this.title;
				}
			}
		}

		/// <summary>
		/// Gets or sets the icon of the property dialog.
		/// </summary>
		public Icon Icon
		{
			get { return this.icon; }
			set
			{
				// The same-instance check must come first. Otherwise reassigning the current icon
				// would dispose it and then store the disposed object.
				if (ReferenceEquals(value, this.icon))
				{
					return;
				}

				// The previous icon is disposed whenever it is replaced, including when the new
				// value is null.
				if (null != this.icon)
				{
					this.icon.Dispose();
					this.icon = null;
				}

				this.icon = value;
				if (null != propertyDialogView)
				{
					this.propertyDialogView.Icon = this.icon;
					this.propertyDialogView.ShowIcon = (null != this.icon);
				}
			}
		}

		/// <summary>
		/// Gets or sets the height of the dialog additional to the default dialog height, change this to reserve more space at the bottom of the dialog.
		/// </summary>
		public int AdditionalDialogHeight { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Adds a new page into this dialog.
		/// </summary>
		/// <param name="path">The path of the property page.</param>
		/// <param name="callback">A method that returns a property page.</param>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Using internal library Robustness class to validate arguments.")]
		public void AddPage(string path, CreatePropertyPageCallback callback)
		{
			// Only callback is validated. pageFactories.Add throws for a null path or a path that
			// was already added.
			Robustness.ValidateArgumentNotNull("callback", callback);
			// The callback always receives null as its argument on this route.
			this.AddPage(path, new PageFactory(callback, null));
		}

		/// <summary>
		/// Shows the property dialog showing only a specific page.
		/// </summary>
		/// <param name="path">The path of the property page to show.</param>
		/// <param name="context">The property context.</param>
		/// <param name="mainForm">The form to use as parent </param>
		/// <remarks>
		/// <para>
		/// Closing the property dialog after ShowDialog has been called is done by calling <see cref="Form.Close()"/>.
		/// </para>
		/// </remarks>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Validated in ShowPage(path, context, mainForm, offset)")]
		public void ShowPage(string path, PropertyContext context, Form mainForm)
		{
			// A zero offset leaves the dialog centred on mainForm.
			this.ShowPage(path, context, mainForm, new Point(0, 0));
		}

		/// <summary>
		/// Shows the property dialog showing only a specific page.
		/// </summary>
		/// <param name="path">The path of the property page to show.</param>
		/// <param name="context">The property context.</param>
		/// <param name="mainForm">The form to use as parent </param>
		/// <param name="offset">The amount to move the dialog relative to the center of the mainForm. </param>
		/// <remarks>
		/// <para>
		/// Closing the property dialog after ShowDialog has been called is done by calling <see cref="Form.Close()"/>.
		/// </para>
		/// </remarks>
		public void ShowPage(string path, PropertyContext context, Form mainForm, Point offset)
		{
			// The view is created lazily on the first show and reused. After it is disposed, the
			// next call builds a new one.
			if (propertyDialogView == null)
			{
				CreateView();
			}

			propertyDialogView.ShowPage(path, context, mainForm, offset);
		}

		/// <summary>
		/// Shows the property dialog showing only a specific page.
		/// </summary>
		/// <param name="path">The path of the property page to show.</param>
		/// <param name="context">The property context.</param>
		/// <param name="mainForm">The form to use as parent </param>
		/// <param name="offset">The amount to move the dialog relative to the center of the mainForm. </param>
		/// <returns>
		/// Returns the <see cref="DialogResult"/> of the <see cref="Form.ShowDialog()"/> call on the <see cref="PropertyDialog"/>.
		/// </returns>
		/// <remarks>
		/// <para>
		/// Closing the property dialog after ShowDialog has been called is done by calling <see cref="Form.Close()"/>.
		/// </para>
		/// </remarks>
		public DialogResult ShowPageModal(string path, PropertyContext context, Form mainForm, Point offset)
		{
			if (propertyDialogView == null)
			{
				CreateView();
			}

			return propertyDialogView.ShowPageModal(path, context, mainForm, offset);
		}

		/// <summary>
		/// Closes this instance and releases its resources.
		/// </summary>
		public void Close()
		{
			// Does nothing if the view was never created or has already been disposed.
			if (this.propertyDialogView != null)
			{
				this.propertyDialogView.Close();
			}
		}

		/// <summary>
		/// Occurs when the property dialog has closed.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Subscribe to this event if you need to do configuration immediately after the dialog has been closed.
		/// </para>
		/// </remarks>
		public event EventHandler Closed;
		#endregion

		#region Private methods
		/// <summary>
		/// Pages must be added before the first show. CreateView copies the paths into the view
		/// only once.
		/// </summary>
		private void AddPage(string path, PageFactory factory)
		{
			this.pageFactories.Add(path, factory);
		}

		private void CreateView()
		{
			this.propertyDialogView = new PropertyDialogView();
			this.propertyDialogView.Text = this.Title;
			this.propertyDialogView.Icon = this.Icon;
			this.propertyDialogView.ShowIcon = (null != this.Icon);
			// AdditionalDialogHeight is read only here, so later changes do not affect an existing
			// view.
			this.propertyDialogView.Height += this.AdditionalDialogHeight;
			// Only the paths are handed to the view. Page controls are built on demand through
			// RequestPage.
			foreach (KeyValuePair<string, PageFactory> p in this.pageFactories)
			{
				this.propertyDialogView.AddPage(p.Key);
			}

			// These handlers are removed again in propertyDialogView_Disposed.
			this.propertyDialogView.Closed += this.propertyDialogView_Closed;
			this.propertyDialogView.Disposed += this.propertyDialogView_Disposed;
			this.propertyDialogView.RequestPage += this.propertyDialogView_RequestPage;
		}

		/// <summary>
		/// Pairs a page callback with the argument it is invoked with.
		/// </summary>
		private class PageFactory
		{
			public PageFactory(CreatePropertyPageCallback callback, object argument)
			{
				this.callback = callback;
				this.argument = argument;
			}

			public Control CreatePropertyPage()
			{
				return callback(argument);
			}

			readonly CreatePropertyPageCallback callback;
			readonly object argument;
		}

		private void propertyDialogView_RequestPage(object sender, RequestPropertyPageEventArgs e)
		{
			// Each request invokes the callback again and returns a new page. A path that was
			// never added throws KeyNotFoundException.
			e.PropertyPage = this.pageFactories[e.Path].CreatePropertyPage();
		}

		private void propertyDialogView_Closed(object sender, EventArgs e)
		{
			if (this.Closed != null)
			{
				this.Closed(this, e);
			}
		}

		private void propertyDialogView_Disposed(object sender, EventArgs e)
		{
			// Unhooking and clearing the field lets the next ShowPage or ShowPageModal build a
			// fresh view, and keeps the disposed view from calling back into this dialog.
			this.propertyDialogView.Closed -= this.propertyDialogView_Closed;
			this.propertyDialogView.Disposed -= this.propertyDialogView_Disposed;
			this.propertyDialogView.RequestPage -= this.propertyDialogView_RequestPage;
			this.propertyDialogView = null;
		}

		#endregion

		#region Private fields

		private Dictionary<string, PageFactory> pageFactories = new Dictionary<string, PageFactory>();
		#endregion
	}
}
