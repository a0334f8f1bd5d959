using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	[DoNotUseOutsideAssembly]
	internal sealed class CachingControl : UserControl
	{
		/// <summary>
		/// This is the minimum server technical version that supports caching; servers reporting an
		/// older or null version have caching disabled.
		/// </summary>
		private static readonly Version Zalvinia550 = new Version(27, 0, 0, 080);

		#region Private variables

		private DesignerForm controller;
		private CachedInformationLinkElement informationLink;
		private bool initializing;

		#endregion Private variables

		/// <summary>
		/// Requred designer variable. 
		/// </summary>
		private System.ComponentModel.IContainer components;
		private Label validationDataSourceLabel;
		private ComboBox validationDataSource;
		private CheckBox cacheable;
		private Label timeoutLabel;
		private Label validationQueryLabel;
		private TextBox validationQuery;
		private NumericUpDown timeout;

		#region Public constructors

		/// <summary>
		/// Constructs a new <see cref="CachingControl"/>.
		/// </summary>
		public CachingControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructs a new <see cref="CachingControl"/>.
		/// </summary>
		/// <param name="controller">The <see cref="DesignerForm"/> controller.</param>
		/// <param name="element">The <see cref="CachedInformationLinkElement"/>.</param>
		public CachingControl(DesignerForm controller, CachedInformationLinkElement element)
			: this()
		{
			Initialize(controller, element);
		}

		#endregion Public constructors

		/// <summary>
		/// Gets the <see cref="CachedInformationLinkElement"></see>.
		/// </summary>
		public CachedInformationLinkElement InformationLink
		{
			get { return informationLink; }
		}

		internal void Initialize(DesignerForm controller, CachedInformationLinkElement element)
		{
			SuspendLayout();
			// Detaching first lets Initialize be called again without subscribing the handler
			// twice or leaving it on the previous element.
			DeregisterTriggers();

			// This flag stops the control change events raised while fields are filled in below
			// from writing new cache settings back to the element.
			initializing = true;
			this.controller = controller;
			informationLink = element;

			if (ServerSupportsCaching())
			{
				// Setup caching for cacheable
				Guid validationQueryDataSourceId = Guid.Empty;
				if (element.CacheSettings != null)
				{
					cacheable.Checked = element.CacheSettings.Cacheable;
					timeout.Text = element.CacheSettings.CacheTimeout.ToString(CultureInfo.InvariantCulture);

					// Get out infolink cache settings validation query
					List<InformationLinkCacheSettings.ValidationQuery> queries = element.CacheSettings.CacheValidationQueries;
					// Only the first validation query is edited in this control; any further
					// queries are dropped the next time settings are saved.
					if (queries != null && queries.Count > 0)
					{
						InformationLinkCacheSettings.ValidationQuery query = queries[0];
						validationQueryDataSourceId = query.DataSourceId;
						validationQuery.Text = query.SqlQuery;
					}
				}

				SetupValidationDataSources(validationQueryDataSourceId);
				SetEnabledStatus();
			}
			else
			{
				cacheable.Checked = false;
				cacheable.Enabled = false;
				SetEnabledStatus();
			}

			// The handler is attached in both branches, so the data source list is rebuilt
			// whenever the link's elements change.
			informationLink.Elements.ItemsChanged += ElementsItemsChanged;

			initializing = false;
			ResumeLayout();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">True if managed resources should be disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				DeregisterTriggers();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets up the validation data source combobox with the appropriate <see cref="CachedDataSource"/>s.
		/// </summary>
		/// <param name="dataSourceId">The data source id of the items to select.</param>
		private void SetupValidationDataSources(Guid dataSourceId)
		{
			using (controller.NotifyWork())
			{
				validationDataSource.SuspendLayout();
				// The previous selection is remembered so it can be restored after the list is
				// rebuilt. A match on the requested id takes precedence and clears it.
				CachedDataSource currentSelectedItem = (CachedDataSource)validationDataSource.SelectedItem;

				validationDataSource.Items.Clear();
				int indexOfDataSource = -1;

				foreach (Guid id in informationLink.Elements.Keys)
				{
					CachedColumnElement columnElement = informationLink.Elements[id].Element as CachedColumnElement;
					if (columnElement != null)
					{
						foreach (CachedDataSourceColumn column in columnElement.ColumnsExpression.Columns)
						{
							CachedDataSource cachedDataSource = controller.Cache.GetCachedElement<CachedDataSource>
								(column.Item.DataSourceId);
							// Each data source is listed once, even when several columns or
							// procedures use it.
							if (cachedDataSource != null && !validationDataSource.Items.Contains(cachedDataSource))
							{
								int index = validationDataSource.Items.Add(cachedDataSource);
								if (cachedDataSource.Id.Equals(dataSourceId))
								{
									indexOfDataSource = index;
									currentSelectedItem = null;
								}
							}
						}
					}

					CachedProcedureElement procedureElement = informationLink.Elements[id].Element as CachedProcedureElement;
					if (procedureElement != null)
					{
						CachedDataSource cachedDataSource = procedureElement.CachedDataSourceProcedure.Value.CachedDataSource;
						if (cachedDataSource != null && !validationDataSource.Items.Contains(cachedDataSource))
						{
							int index = validationDataSource.Items.Add(cachedDataSource);
							if (cachedDataSource.Id.Equals(dataSourceId))
							{
								indexOfDataSource = index;
								currentSelectedItem = null;
							}
						}
					}
				}

				// See if we have something to restore as a default
				if (currentSelectedItem != null)
				{
					indexOfDataSource = validationDataSource.Items.IndexOf(currentSelectedItem);
				}

				// With no data sources at all, the query and data source inputs are disabled
				// regardless of the checkbox. SetEnabledStatus is always called afterwards to
				// apply the checkbox state.
				validationQuery.Enabled = true;
				validationDataSource.Enabled = true;
				if (indexOfDataSource >= 0)
				{
					validationDataSource.SelectedIndex = indexOfDataSource;
				}
				else if (validationDataSource.Items.Count > 0)
				{
					validationDataSource.SelectedIndex = 0;
				}
				else
				{
					validationQuery.Enabled = false;
					validationDataSource.Enabled = false;
				}

				// Setting this after the items are added still works, because DisplayMember
				// applies to all items.
				validationDataSource.DisplayMember = "Name";
				validationDataSource.ResumeLayout();
			}
		}

		/// <summary>
		/// Set the enabled status based on current state.
		/// </summary>
		private void SetEnabledStatus()
		{
			if (cacheable.Checked)
			{
				timeout.Enabled = true;

				if (validationDataSource.Items.Count > 0)
				{
					validationDataSource.Enabled = true;
					validationQuery.Enabled = true;
				}
				else
				{
					validationDataSource.Enabled = false;
					validationQuery.Enabled = false;
				}
			}
			else
			{
				timeout.Enabled = false;
				validationDataSource.Enabled = false;
				validationQuery.Enabled = false;
			}
		}

		private bool ServerSupportsCaching()
		{
			ConnectivityService connectivityService = controller.ServiceProvider.GetService<ConnectivityService>();
			if (connectivityService == null)
			{
				return false;
			}

			ServerInformation serverInformation = connectivityService.Server;
			if (serverInformation == null)
			{
				return false;
			}

			Version version = serverInformation.TechnicalVersion;
			// The server must be at or above the minimum version; an equal version counts as
			// supported.
			if (version != null && !(version.CompareTo(Zalvinia550) < 0))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Deregister triggers.
		/// </summary>
		private void DeregisterTriggers()
		{
			if (informationLink != null)
			{
				informationLink.Elements.ItemsChanged -= ElementsItemsChanged;
			}
		}

		/// <summary>
		/// Call if the caching settings have been modified.
		/// Copies the user settings into a new set of <see cref="InformationLinkCacheSettings"/> and assigns
		/// the set to the <see cref="InformationLink"/>.
		/// </summary>
		private void UpdateCacheSettings()
		{
			if (initializing)
			{
				return;
			}

			bool newCacheable = cacheable.Checked;
			// The timeout value is truncated to int, and the NumericUpDown maximum equals
			// int.MaxValue, so the cast cannot overflow.
			int newTimeout = (int)timeout.Value;
			List<InformationLinkCacheSettings.ValidationQuery> queries = null;
			// A validation query is stored only when text is present. An empty box saves no query,
			// even if a data source is selected.
			if (validationQuery.Text.Length > 0 && validationDataSource.SelectedItem != null)
			{
				queries = new List<InformationLinkCacheSettings.ValidationQuery>();
				// A query is stored only when a data source is selected. The text
				// box is disabled when the list is empty, but text loaded from saved settings can
				// remain.
				CachedDataSource cachedDataSource = (CachedDataSource)validationDataSource.SelectedItem;
				queries.Add(new InformationLinkCacheSettings.ValidationQuery(cachedDataSource.Id, validationQuery.Text));
			}

			// A new settings object is assigned on every edit instead of mutating the existing
			// one.
			informationLink.CacheSettings = new InformationLinkCacheSettings(newCacheable, newTimeout, queries);
		}

		#region Event handling

		/// <summary>
		/// Handles if <see cref="CachedInformationLinkElement.Elements"/> was modified.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EventArgs"/>.</param>
		private void ElementsItemsChanged(object sender, EventArgs e)
		{
			// Passing an empty id means no stored id will match, so the previous selection is kept
			// if it is still listed, and the first item is chosen otherwise.
			SetupValidationDataSources(Guid.Empty);
			SetEnabledStatus();
		}

		/// <summary>
		/// Handles if the cacheable check box was clicked.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EventArgs"/>.</param>
		private void CacheableClick(object sender, EventArgs e)
		{
			SetEnabledStatus();
			UpdateCacheSettings();
		}

		/// <summary>
		/// Handles if the validation data source was modified.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EventArgs"/>.</param>
		private void ValidationDataSourceSelectedIndexChanged(object sender, EventArgs e)
		{
			// Changing the data source has no effect until a query is entered, because settings
			// without a query do not store a data source.
			if (validationQuery.Text.Length > 0)
			{
				UpdateCacheSettings();
			}
		}

		/// <summary>
		/// Handles if the validation query text has changed.
		/// </summary>
		/// <param name="sender">The sender object.</param>
		/// <param name="e">The <see cref="EventArgs"/>.</param>
		private void ValidationQueryTextChanged(object sender, EventArgs e)
		{
			UpdateCacheSettings();
		}

		private void TimeoutValueChanged(object sender, EventArgs e)
		{
			UpdateCacheSettings();
		}

		#endregion Event handling


		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CachingControl));
			this.validationDataSourceLabel = new System.Windows.Forms.Label();
			this.validationDataSource = new System.Windows.Forms.ComboBox();
			this.cacheable = new System.Windows.Forms.CheckBox();
			this.timeoutLabel = new System.Windows.Forms.Label();
			this.validationQueryLabel = new System.Windows.Forms.Label();
			this.validationQuery = new System.Windows.Forms.TextBox();
			this.timeout = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.timeout)).BeginInit();
			this.SuspendLayout();
			// 
			// validationDataSourceLabel
			// 
			resources.ApplyResources(this.validationDataSourceLabel, "validationDataSourceLabel");
			this.validationDataSourceLabel.Name = "validationDataSourceLabel";
			// 
			// validationDataSource
			// 
			this.validationDataSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.validationDataSource, "validationDataSource");
			this.validationDataSource.FormattingEnabled = true;
			this.validationDataSource.Name = "validationDataSource";
			this.validationDataSource.SelectedIndexChanged += new System.EventHandler(this.ValidationDataSourceSelectedIndexChanged);
			// 
			// cacheable
			// 
			resources.ApplyResources(this.cacheable, "cacheable");
			this.cacheable.Name = "cacheable";
			this.cacheable.UseVisualStyleBackColor = true;
			this.cacheable.Click += new System.EventHandler(this.CacheableClick);
			// 
			// timeoutLabel
			// 
			resources.ApplyResources(this.timeoutLabel, "timeoutLabel");
			this.timeoutLabel.Name = "timeoutLabel";
			// 
			// validationQueryLabel
			// 
			resources.ApplyResources(this.validationQueryLabel, "validationQueryLabel");
			this.validationQueryLabel.Name = "validationQueryLabel";
			// 
			// validationQuery
			// 
			resources.ApplyResources(this.validationQuery, "validationQuery");
			this.validationQuery.Name = "validationQuery";
			this.validationQuery.TextChanged += new System.EventHandler(this.ValidationQueryTextChanged);
			// 
			// timeout
			// 
			resources.ApplyResources(this.timeout, "timeout");
			this.timeout.Maximum = new decimal(new int[] {
            2147483647,
            0,
            0,
            0});
			this.timeout.Name = "timeout";
			this.timeout.Value = new decimal(new int[] {
            7200,
            0,
            0,
            0});
			this.timeout.ValueChanged += new System.EventHandler(this.TimeoutValueChanged);
			// 
			// CachingControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.timeout);
			this.Controls.Add(this.validationQuery);
			this.Controls.Add(this.validationQueryLabel);
			this.Controls.Add(this.timeoutLabel);
			this.Controls.Add(this.cacheable);
			this.Controls.Add(this.validationDataSource);
			this.Controls.Add(this.validationDataSourceLabel);
			this.Name = "CachingControl";
			((System.ComponentModel.ISupportInitialize)(this.timeout)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
