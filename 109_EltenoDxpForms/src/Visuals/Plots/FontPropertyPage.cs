/*
 * Shows a list of font settings next to a font editor; a change in the editor is written to every
 * selected setting, inside one document transaction when a node is given. The settings come either
 * from a getter, reloaded by HandleNewSettings whenever the getter's trigger or any setting's font
 * trigger fires, or from a fixed list, where font changes only refresh the controls through the
 * base page's EventManager. OnUpdateControls syncs the list box items with the settings list by
 * position, and GetSelectedSettings relies on that order to map selected indices back to settings.
 * Selecting entries loads their fonts into the editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Components;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// A basic collection of functionality for any property page
	/// that wishes to deal with font settings that can't be
	/// easily encapsulated by FontStylesControl.
	/// 
	/// Of particular intereset: getting settings and triggers
	/// from a method, and updating them appropriately.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	internal class FontPropertyPage : PropertyPage
	{
		private readonly DocumentNode documentNode;
		private readonly List<FontSettings> settings;

		/// <summary>
		/// Set only by the getter constructor; null when a fixed list is passed in.
		/// </summary>
		private readonly Func<IEnumerable<FontSettings>> settingsGetter;
		private readonly Trigger settingsTrigger;

		/// <summary>
		/// Replaced on every HandleNewSettings call; it holds the subscription that triggers the
		/// next reload.
		/// </summary>
		private ExternalEventManager settingsEventManager;

		private IContainer components;
		private Label settingsLabel;
		private ToolTipListBox SettingsListBox;
		private FontControl fontControl;
		private Button applyToDocumentButton;

		/// <summary>
		/// Creates a new FontPropertyPage object.
		/// 
		/// Used for designer only.
		/// </summary>
		private FontPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates a new FontPropertyPage.
		/// </summary>
		/// <param name="settingsGetter">A function that gets the settings we're dealing with.</param>
		/// <param name="settingsTrigger">A trigger to let us know when these settings change.</param>
		/// <param name="topicId">The topic for this control.</param>
		/// <param name="documentNode">Optional document node for transactions in apply to All</param>
		public FontPropertyPage(
			Func<IEnumerable<FontSettings>> settingsGetter,
			Trigger settingsTrigger,
			string topicId,
			DocumentNode documentNode)
			: base(topicId)
		{
			Robustness.ValidateArgumentNotNull("settingsGetter", settingsGetter);
			Robustness.ValidateArgumentNotNull("settingsTrigger", settingsTrigger);

			InitializeComponent();

			this.documentNode = documentNode;
			this.settingsGetter = settingsGetter;
			this.settingsTrigger = settingsTrigger;
			settings = new List<FontSettings>();

			// settings is still empty at this point, so this adds nothing; HandleNewSettings then
			// loads the settings and refreshes the controls.
			UpdateSettingsListBox();
			HandleNewSettings();
			fontControl.FontInfoChanged += FontControlOnFontInfoChanged;
			// Hidden in every constructor; callers reach it through ApplyToDocumentButton.
			applyToDocumentButton.Visible = false;
		}

		public FontPropertyPage(
			IEnumerable<FontSettings> settings,
			string topicId,
			DocumentNode documentNode)
			: base(topicId)
		{
			InitializeComponent();

			this.documentNode = documentNode;
			// Copied into a list so positions stay fixed for the list box mapping.
			this.settings = settings.ToList();
			UpdateSettingsListBox();

			var trigger = Trigger.CreateCompositeTrigger(this.settings.Select(s => s.CreateFontInfoTrigger()).ToArray());

			// In this mode the list itself never changes, so font changes only refresh the shown
			// items.
			EventManager.AddEventHandler(UpdateControls, trigger);

			fontControl.FontInfoChanged += FontControlOnFontInfoChanged;
			applyToDocumentButton.Visible = false;
		}

		protected FontPropertyPage(IEnumerable<FontSettings> settings, string topicId)
			: this(settings, topicId, null) { }

		public Button ApplyToDocumentButton
		{
			get { return applyToDocumentButton; }
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (settingsEventManager != null)
				{
					settingsEventManager.Dispose();
					settingsEventManager = null;
				}
			}
			base.Dispose(disposing);
		}

		protected IEnumerable<FontSettings> GetSelectedSettings()
		{
			// Indices are list box positions, which match settings positions because
			// OnUpdateControls writes the items in settings order.
			foreach (var index in SettingsListBox.SelectedIndices)
			{
				yield return settings[(int)index];
			}
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();
			try
			{
				var newSettings = settings;
				// The selection is saved before items are replaced so it can be restored
				// afterwards.
				var currentIndices = SettingsListBox.SelectedIndices.Cast<int>().ToList();
				SuspendLayout();

				int settingsCount = 0;
				ListBox.ObjectCollection controlSettings = SettingsListBox.Items;
				foreach (FontSettings setting in newSettings)
				{
					if (controlSettings.Count > settingsCount)
					{
						// Items are replaced in place instead of cleared, so existing positions
						// survive the refresh.
						controlSettings[settingsCount] = setting;
					}
					else
					{
						controlSettings.Add(setting);
					}

					settingsCount++;
				}

				while (newSettings.Count < controlSettings.Count)
				{
					controlSettings.RemoveAt(controlSettings.Count - 1);
				}

				// Work around because in win 8 setting SelectedIndices to null throws exception
				SettingsListBox.ClearSelected();
				// Only indices that still exist are restored; for example, if index 2 was selected
				// and the list shrinks to 2 items, it is dropped.
				foreach (var index in currentIndices)
				{
					if (index < SettingsListBox.Items.Count)
					{
						SettingsListBox.SelectedIndices.Add(index);
					}
				}
			}
			finally
			{
				ResumeLayout();
			}
		}

		/// <summary>
		/// Hook for derived pages, called after the editor is loaded from a new selection; it does
		/// nothing here.
		/// </summary>
		protected virtual void OnSelectedFontSettingsChanged()
		{
		}

		private void FontControlOnFontInfoChanged(object sender, FontControl.FontSettings fontSettings)
		{
			// Changes the editor reports while the page is refreshing are ignored.
			if (IsUpdating)
				return;

			var command = new Executor(() =>
			{
				foreach (FontSettings selectedSpecifics in GetSelectedSettings())
				{
					// Each setting's new FontInfo is computed from that setting's own current
					// value, not copied from one shared font.
					selectedSpecifics.FontInfo = fontSettings.ApplySettings(selectedSpecifics.FontInfo);
				}
			});

			// With a node, all selected settings change in one transaction; without one, they are
			// set directly.
			if (documentNode != null)
			{
				documentNode.Transactions.ExecuteTransaction(command);
			}
			else
			{
				command();
			}
		}

		private void HandleNewSettings()
		{
			// The old subscription is dropped before a new one is made.
			if (settingsEventManager != null)
				settingsEventManager.Dispose();

			settings.Clear();
			// The getter is called once and its result is copied.
			settings.AddRange(settingsGetter().ToList());
			UpdateControls();

			List<Trigger> triggers = settings.Select(s => s.CreateFontInfoTrigger()).ToList();
			triggers.Add(settingsTrigger);

			var combinedTrigger = Trigger.CreateCompositeTrigger(triggers.ToArray());
			settingsEventManager = new ExternalEventManager();

			// Subscribes itself again, so every change reloads the settings and rebuilds the
			// trigger set for the new list.
			settingsEventManager.AddEventHandler(HandleNewSettings, combinedTrigger);
		}

		private void SettingsListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			fontControl.SetFonts(
				GetSelectedSettings().Select(s => s.FontInfo),
				GetSelectedSettings().All(setting => setting.SupportsBoldAndItalic));

			OnSelectedFontSettingsChanged();
		}

		private void UpdateSettingsListBox()
		{
			SettingsListBox.Items.AddRange(settings.Cast<object>().ToArray());
			if (SettingsListBox.Items.Count > 0)
			{
				// The first entry is preselected so the editor starts with a font.
				SettingsListBox.SelectedIndex = 0;
			}
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FontPropertyPage));
			settingsLabel = new Label();
			SettingsListBox = new ToolTipListBox();
			fontControl = new FontControl();
			applyToDocumentButton = new Button();
			SuspendLayout();
			// 
			// settingsLabel
			// 
			resources.ApplyResources(settingsLabel, "settingsLabel");
			settingsLabel.Name = "settingsLabel";
			// 
			// SettingsListBox
			// 
			resources.ApplyResources(SettingsListBox, "SettingsListBox");
			SettingsListBox.DisplayMember = "Name";
			SettingsListBox.FormattingEnabled = true;
			SettingsListBox.Name = "SettingsListBox";
			SettingsListBox.SelectionMode = SelectionMode.MultiExtended;
			SettingsListBox.SelectedIndexChanged += SettingsListBoxSelectedIndexChanged;
			// 
			// fontControl
			// 
			resources.ApplyResources(fontControl, "fontControl");
			fontControl.Name = "fontControl";
			// 
			// applyToDocumentButton
			// 
			resources.ApplyResources(applyToDocumentButton, "applyToDocumentButton");
			applyToDocumentButton.Name = "applyToDocumentButton";
			applyToDocumentButton.UseVisualStyleBackColor = true;
			// 
			// FontPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(applyToDocumentButton);
			Controls.Add(fontControl);
			Controls.Add(SettingsListBox);
			Controls.Add(settingsLabel);
			Name = "FontPropertyPage";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
