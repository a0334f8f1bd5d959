/*
 * Designer half of the aggregations page. InitializeComponent creates the two multi-select
 * ToolTipListBox controls, the buttons and the labels, and loads their layout and text from
 * resources. It also wires the click, selection and key handlers defined in the other half of the
 * class; setButton gets no Click handler here.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using System.CodeDom.Compiler;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Framework.DocumentModel;
	
	partial class SummaryTableAggregationsPropertyPage
	{
		/// <summary>
		/// Required designer method - please do not modify
		/// the following code.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new ComponentResourceManager(typeof(SummaryTableAggregationsPropertyPage));
			errorProvider = new System.Windows.Forms.ErrorProvider(components);
			buttonPanel = new System.Windows.Forms.Panel();
			removeButton = new System.Windows.Forms.Button();
			removeAllButton = new System.Windows.Forms.Button();
			moveDownButton = new System.Windows.Forms.Button();
			moveUpButton = new System.Windows.Forms.Button();
			addButton = new System.Windows.Forms.Button();
			setButton = new System.Windows.Forms.Button();
			tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			availableAggregationsLabel = new System.Windows.Forms.Label();
			selectedColumnsLabel = new System.Windows.Forms.Label();
			selectedItemsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			availableItemsListBox = new Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
			buttonPanel.SuspendLayout();
			tableLayoutPanel.SuspendLayout();
			SuspendLayout();
			// 
			// errorProvider
			// 
			errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			errorProvider.ContainerControl = this;
			// 
			// buttonPanel
			// 
			buttonPanel.Controls.Add(removeButton);
			buttonPanel.Controls.Add(removeAllButton);
			buttonPanel.Controls.Add(moveDownButton);
			buttonPanel.Controls.Add(moveUpButton);
			buttonPanel.Controls.Add(addButton);
			buttonPanel.Controls.Add(setButton);
			resources.ApplyResources(buttonPanel, "buttonPanel");
			buttonPanel.Name = "buttonPanel";
			// 
			// removeButton
			// 
			resources.ApplyResources(removeButton, "removeButton");
			removeButton.Name = "removeButton";
			removeButton.Click += new System.EventHandler(removeButton_Click);
			// 
			// removeAllButton
			// 
			resources.ApplyResources(removeAllButton, "removeAllButton");
			removeAllButton.Name = "removeAllButton";
			removeAllButton.Click += new System.EventHandler(removeAllButton_Click);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(moveDownButton, "moveDownButton");
			moveDownButton.Name = "moveDownButton";
			moveDownButton.Click += new System.EventHandler(moveDownButton_Click);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(moveUpButton, "moveUpButton");
			moveUpButton.Name = "moveUpButton";
			moveUpButton.Click += new System.EventHandler(moveUpButton_Click);
			// 
			// addButton
			// 
			resources.ApplyResources(addButton, "addButton");
			addButton.Name = "addButton";
			addButton.Click += new System.EventHandler(addButton_Click);
			// 
			// setButton
			// 
			resources.ApplyResources(setButton, "setButton");
			setButton.Name = "setButton";
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(tableLayoutPanel, "tableLayoutPanel");
			tableLayoutPanel.Controls.Add(availableAggregationsLabel, 0, 0);
			tableLayoutPanel.Controls.Add(buttonPanel, 1, 2);
			tableLayoutPanel.Controls.Add(selectedColumnsLabel, 2, 0);
			tableLayoutPanel.Controls.Add(selectedItemsListBox, 2, 2);
			tableLayoutPanel.Controls.Add(availableItemsListBox, 0, 2);
			tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// availableAggregationsLabel
			// 
			resources.ApplyResources(availableAggregationsLabel, "availableAggregationsLabel");
			availableAggregationsLabel.Name = "availableAggregationsLabel";
			// 
			// selectedColumnsLabel
			// 
			resources.ApplyResources(selectedColumnsLabel, "selectedColumnsLabel");
			selectedColumnsLabel.Name = "selectedColumnsLabel";
			// 
			// selectedItemsListBox
			// 
			selectedItemsListBox.CausesValidation = false;
			resources.ApplyResources(selectedItemsListBox, "selectedItemsListBox");
			selectedItemsListBox.FormattingEnabled = true;
			selectedItemsListBox.Name = "selectedItemsListBox";
			selectedItemsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			selectedItemsListBox.SelectedIndexChanged += new System.EventHandler(selectedItemsListBox_SelectedIndexChanged);
			selectedItemsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(selectedItemsListBox_KeyDown);
			// 
			// availableItemsListBox
			// 
			availableItemsListBox.CausesValidation = false;
			resources.ApplyResources(availableItemsListBox, "availableItemsListBox");
			availableItemsListBox.FormattingEnabled = true;
			availableItemsListBox.Name = "availableItemsListBox";
			availableItemsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			availableItemsListBox.SelectedIndexChanged += new System.EventHandler(availableItemsListBox_SelectedIndexChanged);
			availableItemsListBox.KeyDown += new System.Windows.Forms.KeyEventHandler(availableItemsListBox_KeyDown);
			// 
			// PropertyPage
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(tableLayoutPanel);
			Name = "SummaryTableAggregationsPropertyPage";
			((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
			buttonPanel.ResumeLayout(false);
			tableLayoutPanel.ResumeLayout(false);
			tableLayoutPanel.PerformLayout();
			ResumeLayout(false);
		}

		/// <summary>
		/// Owns the ErrorProvider and is disposed in the page's Dispose override.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ErrorProvider errorProvider;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Label availableAggregationsLabel;
		private System.Windows.Forms.Panel buttonPanel;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button removeAllButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button setButton;
		private System.Windows.Forms.Label selectedColumnsLabel;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox selectedItemsListBox;
		private Elteno.Dxp.Forms.Data.Transformations.Common.ToolTipListBox availableItemsListBox;
	}
}
