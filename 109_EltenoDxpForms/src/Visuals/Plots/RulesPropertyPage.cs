/*
 * Hosts a FilterRulesControl that shows a FilterRuleCollection and adds buttons to add, edit,
 * remove and reorder rules. Each button passes the control's currently selected rule back to it.
 * Button states are recomputed at construction and on each Selection event from the control.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
    internal partial class RulesPropertyPage : PropertyPage
    {
        #region Data members

        private readonly FilterRuleCollection filterRules;

        #endregion

        #region Constructor

        /// <summary>
        /// The collection is handed to the control before the Selection event is wired and the
        /// buttons are first set.
        /// </summary>
        public RulesPropertyPage(FilterRuleCollection filterRules, string topicId)
            : base(topicId)
        {
            this.InitializeComponent();

            this.filterRules = filterRules;
            this.filterRulesControl.Initialize(this.filterRules);
            this.filterRulesControl.SetHelpKeyword("100137");

            this.filterRulesControl.Selection += this.SelectionChanged;

            this.UpdateButtons();
        }

        // Needed for MSvisdesigner
        private RulesPropertyPage()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Edit and remove need a selection, and moving needs room to move. With three rules and
        /// index 0 selected, up is off and down is on because 0 &lt; 2. With index 2, up is on and
        /// down is off. With one rule, both are off.
        /// </summary>
        internal void UpdateButtons()
        {
            var selectedRuleComponent = this.filterRulesControl.SelectedRuleControl;
            var hasSelection = (selectedRuleComponent != null);

            this.editRuleButton.Enabled = hasSelection;
            this.removeRuleButton.Enabled = hasSelection;

            var ruleIndex = hasSelection ? this.filterRules.IndexOf(selectedRuleComponent.Rule as FilterRule) : 0;
            this.moveUpButton.Enabled = hasSelection && ruleIndex > 0;
            this.moveDownButton.Enabled = hasSelection && ruleIndex < this.filterRules.Count - 1;
        }

        #endregion

        #region Event handlers

        private void SelectionChanged(object sender, EventArgs e)
        {
            this.UpdateButtons();
        }

        /// <summary>
        /// Adding needs no selection; the other handlers rely on UpdateButtons having enabled them
        /// only when a rule is selected.
        /// </summary>
        private void AddRuleButton_Click(object sender, EventArgs e)
        {
            this.filterRulesControl.AddRule();
        }

        private void EditRuleButton_Click(object sender, EventArgs e)
        {
            this.filterRulesControl.EditSelectedRule(this.filterRulesControl.SelectedRuleControl);
        }

        private void RemoveRuleButton_Click(object sender, EventArgs e)
        {
            this.filterRulesControl.RemoveSelectedRule(this.filterRulesControl.SelectedRuleControl);
        }

        private void MoveUpButton_Click(object sender, EventArgs e)
        {
            this.filterRulesControl.MoveUpSelectedRule(this.filterRulesControl.SelectedRuleControl);
        }

        private void MoveDownButton_Click(object sender, EventArgs e)
        {
            this.filterRulesControl.MoveDownSelectedRule(this.filterRulesControl.SelectedRuleControl);
        }

        #endregion
    }
}
