/*
 * Property page with one checkbox that edits the treemap's UseSeparateColorForMarkedItems setting.
 * When that property changes on the plot, a refresh copies the value into the checkbox. Ticking
 * the checkbox writes the value back, unless the change happened during a refresh, so the two
 * sides do not loop.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [System.ComponentModel.DesignTimeVisible(false)]
    [DoNotUseOutsideAssemblyAttribute]
    internal class TreemapAppearancePropertyPage : PropertyPage
    {
        /// <summary>
        /// Set once by the public constructor after the null check, and cleared on dispose.
        /// </summary>
        private Treemap plot;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox useSeparateColorForMarkedItems;

        private TreemapAppearancePropertyPage() // No parameterless constructor for this class.
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructs a new Treemap Appearance property page.
        /// </summary>
        /// <param name="plot">The treemap this property page works on.</param>
        /// <param name="topicId">The help topic used in the dialog.</param>
        public TreemapAppearancePropertyPage(Treemap plot, string topicId) : base(topicId)
        {
            // The null check runs before InitializeComponent, so a null plot fails before any
            // controls are created.
            Robustness.ValidateArgumentNotNull("plot", plot);
            this.plot = plot;

            this.InitializeComponent();

            // Re-runs UpdateControls whenever the plot's UseSeparateColorForMarkedItems property
            // changes, keeping the checkbox in step with changes made elsewhere.
            this.EventManager.AddEventHandler(this.UpdateControls,
                Trigger.CreatePropertyTrigger(this.plot, Visualization.PropertyNames.UseSeparateColorForMarkedItems));

            // Sets the checkbox from the plot once, so the page opens showing the current value.
            this.UpdateControls();
        }

        /// <summary>
        /// Overrides the base method Dispose()
        /// </summary>
        /// <param name="disposing">If disposing the object or not</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
                this.plot = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs the base refresh first, then mirrors the plot's value into the checkbox.
        /// </summary>
        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();
            this.useSeparateColorForMarkedItems.Checked = this.plot.UseSeparateColorForMarkedItems;
        }

        private void UseSeparateColorForMarkedItemsCheckedChanged(object sender, EventArgs e)
        {
            // Setting Checked during a refresh raises CheckedChanged; returning here keeps that
            // programmatic change from being written back to the plot.
            if (this.IsUpdating)
            {
                return;
            }
            this.plot.UseSeparateColorForMarkedItems = this.useSeparateColorForMarkedItems.Checked;
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreemapAppearancePropertyPage));
            this.useSeparateColorForMarkedItems = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // useSeparateColorForMarkedItems
            // 
            resources.ApplyResources(this.useSeparateColorForMarkedItems, "useSeparateColorForMarkedItems");
            this.useSeparateColorForMarkedItems.Name = "useSeparateColorForMarkedItems";
            this.useSeparateColorForMarkedItems.UseVisualStyleBackColor = true;
            this.useSeparateColorForMarkedItems.CheckedChanged += new System.EventHandler(this.UseSeparateColorForMarkedItemsCheckedChanged);
            // 
            // TreemapAppearancePropertyPage
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.useSeparateColorForMarkedItems);
            this.Name = "TreemapAppearancePropertyPage";
            this.ResumeLayout(false);
        }
    }
}
