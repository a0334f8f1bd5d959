/*
 * A user control that shows a RuleBuilderControl inside a scroll panel, plus a button to add
 * rules. Initialize must be called before use. It stores the rule collection, the color, shape and
 * font-style flags and the help keyword, and passes them to the builder. The add button opens a
 * modal RuleBuilderDialog on that same collection using the stored values.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Forms.Visuals.Coloring;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
    [DoNotUseOutsideAssembly]
    internal class StyleRulesControl : UserControl
    {
        /// <summary>
        /// Set only by Initialize; until then rules and helpKeyword are null and the flags are
        /// false.
        /// </summary>
        private IRuleCollection rules;
        private bool useForColor;
        private bool useForShape;
        private bool useForFontStyle;
        private string helpKeyword;
        private IContainer components;
        private Panel scrollPanel;
        private RuleBuilderControl ruleBuilderControl;
        private Button addRuleButton;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        public StyleRulesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes this control.
        /// </summary>
        public void Initialize(IRuleCollection rules, bool useForColor, bool useForShape, bool useForFontStyle, string helpKeyword)
        {
            this.useForColor = useForColor;
            this.useForShape = useForShape;
            this.useForFontStyle = useForFontStyle;
            this.rules = rules;
            this.helpKeyword = helpKeyword;

            // The embedded builder and the add dialog share the same collection instance.
            ruleBuilderControl.Initialize(this.rules, useForColor, useForShape, useForFontStyle);
            ruleBuilderControl.SetHelpKeyword(this.helpKeyword);
        }

        private void AddRuleButtonClick(object sender, EventArgs e)
        {
            RuleBuilderDialog dlg;
            // The flags are the ones stored by Initialize; the other literal arguments are passed
            // as written.
            dlg = new RuleBuilderDialog(rules, 0, true, useForColor, useForShape, useForFontStyle, false, false);
            dlg.SetHelpKeyword(helpKeyword);
            dlg.ShowDialog(this);
            // A form shown with ShowDialog is not disposed when it closes, so it is disposed here.
            dlg.Dispose();
        }

        /// <summary>
        /// Releases the unmanaged resources used by this component and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">Indicates whether the managed resources should be released.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StyleRulesControl));
            this.scrollPanel = new System.Windows.Forms.Panel();
            this.ruleBuilderControl = new Elteno.Dxp.Forms.Visuals.Coloring.RuleBuilderControl();
            this.addRuleButton = new System.Windows.Forms.Button();
            this.scrollPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // scrollPanel
            // 
            resources.ApplyResources(this.scrollPanel, "scrollPanel");
            this.scrollPanel.BackColor = System.Drawing.SystemColors.Window;
            this.scrollPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.scrollPanel.Controls.Add(this.ruleBuilderControl);
            this.scrollPanel.Name = "scrollPanel";
            // 
            // ruleBuilderControl
            // 
            this.ruleBuilderControl.AllowDrop = true;
            resources.ApplyResources(this.ruleBuilderControl, "ruleBuilderControl");
            this.ruleBuilderControl.BackColor = System.Drawing.SystemColors.Window;
            this.ruleBuilderControl.Name = "ruleBuilderControl";
            // 
            // addRuleButton
            // 
            resources.ApplyResources(this.addRuleButton, "addRuleButton");
            this.addRuleButton.Name = "addRuleButton";
            this.addRuleButton.UseVisualStyleBackColor = true;
            this.addRuleButton.Click += new System.EventHandler(this.AddRuleButtonClick);
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.addRuleButton);
            this.Controls.Add(this.scrollPanel);
            this.Name = "StyleRulesControl";
            this.scrollPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
