using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// The property page for a TMS layer.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TmsLayerPropertyPage : PropertyPage
	{
		private TmsLayer layer;
		/// <summary>
		/// Null until InitializeComputer runs. It stays null for the parameterless constructor,
		/// which is why Dispose checks for null.
		/// </summary>
		private AsynchronousGreedyComputer<TmsLayer, VisualizationIssueCollection>? issuesComputer;

		#region Dialog editor generated code

#pragma warning disable IDE1006 // Allow weird variable names produced by the dialog editor

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label uriLabel;
		private System.Windows.Forms.TextBox uriTextBox;
		private System.Windows.Forms.Button updateButton;
		private System.Windows.Forms.Label copyrightTextLabel;
		private System.Windows.Forms.TextBox copyrightTextBox;
		private System.Windows.Forms.Label copyrightLinkLabel;
		private System.Windows.Forms.TextBox copyrightLinkTextBox;
		private System.Windows.Forms.ErrorProvider errorProvider;

#pragma warning restore IDE1006 // Weird variable names

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="TmsLayerPropertyPage"/> class.
		/// </summary>
		/// <param name="layer">The <see cref="TmsLayer"/> whose settings are presented for editing.</param>
		/// <param name="topicId">The online help topic ID for this page.</param>
		public TmsLayerPropertyPage(TmsLayer layer, string topicId) : base(topicId)
		{
			this.layer = layer;
			InitializeComponent();
			EventManager.AddEventHandler(UpdateControls,
				Trigger.CreatePropertyTrigger(this.layer, TmsLayer.PropertyNames.UrlTemplate),
				Trigger.CreatePropertyTrigger(this.layer, TmsLayer.PropertyNames.CopyrightText),
				Trigger.CreatePropertyTrigger(this.layer, TmsLayer.PropertyNames.CopyrightLink));
			// Created after InitializeComponent because its callbacks use errorProvider and the
			// text boxes.
			InitializeComputer();
			UpdateControls();
		}
		/// <summary>
		/// Controls only. There is no layer, no trigger and no issues computer.
		/// </summary>
		public TmsLayerPropertyPage() => InitializeComponent();

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				issuesComputer?.Dispose();
				components?.Dispose();

				// Avoid keeping a reference through an event handler to a disposed object.
				layer = null;
			}

			base.Dispose(disposing);
		}

		/// <inheritdoc />
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			// Shows the raw template and link, the same properties UpdateButtonClick writes back.
			uriTextBox.Text = layer.UrlTemplateRaw ?? string.Empty;
			copyrightTextBox.Text = layer.CopyrightText ?? string.Empty;
			copyrightLinkTextBox.Text = layer.CopyrightLinkRaw ?? string.Empty;
			// A TMS layer needs a template, so the button stays disabled while the URL is empty.
			updateButton.Enabled = !string.IsNullOrEmpty(uriTextBox.Text);
		}

		private void InitializeComputer()
		{
			// Makes repeated calls a no-op, so only one computer and one set of triggers exist.
			if (issuesComputer != null)
			{
				return;
			}

			//The updateIssues will have its OnException called on the GUI thread but Update and IsBusyUpdate
			//will be called on a different (by default background) thread, so no GUI control operations are allowed
			//in those methods.
			issuesComputer = new AsynchronousGreedyComputer<TmsLayer, VisualizationIssueCollection>(new SystemWindowsFormsImplementation(), this,
				layer, Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(layer, TmsLayer.PropertyNames.UrlTemplate),
					Trigger.CreatePropertyTrigger(layer, TmsLayer.PropertyNames.CopyrightLink)),
				tmsLayer =>
				{
					var issues = new VisualizationIssueCollection();
					tmsLayer.GeneratePlotIssues(issues);
					return issues;
				},
				issues =>
				{
					//We will only get here if no Update call has been made after the Update call that returned this value
					//and we always return a non-null value from Update.
					if (issues.Any())
					{
						//We stick the issues as error messages next to the UI that corresponds to them
						foreach (var issue in issues)
						{
							// Issues are matched to fields by reporter name. Issues from other
							// reporters are not shown. When several issues match one field,
							// SetError keeps only the last. A padding of -17 moves the icon over
							// the text box's right edge.
							if (issue.Reporters.Contains("urlTemplate"))
							{
								errorProvider.SetError(uriTextBox, string.Format(CultureInfo.InvariantCulture, "{0}: {1}", issue.Title, issue.Message));
								errorProvider.SetIconPadding(uriTextBox, -17);
							}
							else if (issue.Reporters.Contains("copyrightLink"))
							{
								errorProvider.SetError(copyrightLinkTextBox, string.Format(CultureInfo.InvariantCulture, "{0}: {1}", issue.Title, issue.Message));
								errorProvider.SetIconPadding(copyrightLinkTextBox, -17);
							}
						}
					}
					else
					{
						//There are no issues, make sure any errors from a previous update are cleared
						errorProvider.Clear();
					}
				},
				busy =>
				{
					//We clear the error messages when we are busy, so there will not be any inconsistencies between the sets of issues.
					if (busy)
					{
						// Cleared under BeginUpdateControls so that handlers checking IsUpdating
						// ignore any changes made meanwhile.
						using (BeginUpdateControls(this))
						{
							errorProvider.Clear();
						}
					}
				});
		}

		private void UpdateButtonClick(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}

			layer.Transactions.ExecuteTransaction(() =>
			{
				layer.UrlTemplateRaw = uriTextBox.Text;
				layer.CopyrightText = copyrightTextBox.Text;
				layer.CopyrightLinkRaw = copyrightLinkTextBox.Text;
			});
		}

		private void UriTextBoxTextChanged(object sender, EventArgs e)
		{
			// Clears every shown error, not only the URL's, because the errors describe the
			// committed values rather than the edited text.
			errorProvider.Clear();

			// TMS layers have no sensible default value
			updateButton.Enabled = !string.IsNullOrEmpty(uriTextBox.Text);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TmsLayerPropertyPage));
			this.uriLabel = new System.Windows.Forms.Label();
			this.uriTextBox = new System.Windows.Forms.TextBox();
			this.updateButton = new System.Windows.Forms.Button();
			this.copyrightTextLabel = new System.Windows.Forms.Label();
			this.copyrightTextBox = new System.Windows.Forms.TextBox();
			this.copyrightLinkLabel = new System.Windows.Forms.Label();
			this.copyrightLinkTextBox = new System.Windows.Forms.TextBox();
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// uriLabel
			// 
			resources.ApplyResources(this.uriLabel, "uriLabel");
			this.uriLabel.Name = "uriLabel";
			// 
			// uriTextBox
			// 
			resources.ApplyResources(this.uriTextBox, "uriTextBox");
			this.uriTextBox.Name = "uriTextBox";
			this.uriTextBox.TextChanged += new System.EventHandler(this.UriTextBoxTextChanged);
			// 
			// updateButton
			// 
			resources.ApplyResources(this.updateButton, "updateButton");
			this.updateButton.Name = "updateButton";
			this.updateButton.UseVisualStyleBackColor = true;
			this.updateButton.Click += new System.EventHandler(this.UpdateButtonClick);
			// 
			// copyrightTextLabel
			// 
			resources.ApplyResources(this.copyrightTextLabel, "copyrightTextLabel");
			this.copyrightTextLabel.Name = "copyrightTextLabel";
			// 
			// copyrightTextBox
			// 
			resources.ApplyResources(this.copyrightTextBox, "copyrightTextBox");
			this.copyrightTextBox.Name = "copyrightTextBox";
			// 
			// copyrightLinkLabel
			// 
			resources.ApplyResources(this.copyrightLinkLabel, "copyrightLinkLabel");
			this.copyrightLinkLabel.Name = "copyrightLinkLabel";
			// 
			// copyrightLinkTextBox
			// 
			resources.ApplyResources(this.copyrightLinkTextBox, "copyrightLinkTextBox");
			this.copyrightLinkTextBox.Name = "copyrightLinkTextBox";
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// TmsLayerPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.updateButton);
			this.Controls.Add(this.copyrightLinkTextBox);
			this.Controls.Add(this.copyrightTextBox);
			this.Controls.Add(this.copyrightLinkLabel);
			this.Controls.Add(this.uriTextBox);
			this.Controls.Add(this.copyrightTextLabel);
			this.Controls.Add(this.uriLabel);
			this.Name = "TmsLayerPropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
