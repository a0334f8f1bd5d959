/*
 * Shows an instruction text in a TextBox while it is empty and unfocused by switching
 * ControlStyles.UserPaint on and off. UpdateUserInterface runs at construction, on focus changes
 * and on text changes. It sets UserPaint to match UseOnPaintOverride and recreates the handle when
 * the style changes, so that OnPaint either leaves painting to the native control or draws the
 * instruction. A context menu offers clear, cut, copy, paste, delete and select all, and the
 * enabled state of these items is refreshed each time the menu opens. Registered command keys are
 * checked before normal command-key processing.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    [System.ComponentModel.DesignerCategory("Component")]
    internal sealed partial class TextBoxWithUserInstruction : TextBox, ICommandKeyRegistry
    {
        private readonly CommandKeyRegistry commandKeyRegistry;

        public TextBoxWithUserInstruction()
        {
            InitializeComponent();

            this.commandKeyRegistry = new CommandKeyRegistry();

            // The designer-built menu replaces the TextBox's default context menu.
            this.ContextMenuStrip = contextMenuStrip;

            UpdateUserInterface();
        }

        public string Instruction { get; private set; }

        private bool UseOnPaintOverride
        {
            // True exactly when the instruction should be painted in place of the native text
            // rendering.
            get { return !this.Focused && this.Text.Length == 0; }
        }

        public void SetDisplayNameOfEscapeCommand(string text)
        {
            clearToolStripMenuItem.Text = text;
        }

        public void SetInstruction(string instruction)
        {
            Instruction = instruction;
            // Invalidate makes a new instruction appear without waiting for the next focus or text
            // change.
            this.Invalidate();
        }

        void ICommandKeyRegistry.RegisterCommandKeyExecutorThatMayBubble(Keys keys, Keys modifiers, CommandKeyExecutorThatMayBubble commandKeyExecutorThatMayBubble)
        {
            this.commandKeyRegistry.RegisterCommandKeyExecutorThatMayBubble(keys, modifiers, commandKeyExecutorThatMayBubble);
        }

        internal void ExecuteClearCommand()
        {
            this.Clear();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            UpdateUserInterface();
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // This runs on every handle creation, including the recreations made by the UserPaint
            // toggle, so color and font are applied again each time.
            this.ForeColor = GlobalColors.DefaultTextColor.ToColor();
            this.Font = FontGlobals.DefaultFont.ConvertToSystemDrawing();

            // Should have text selected when the handle was created for the first time
            // but it doesn't work unless we wait until the handle is created, to avoid
            // flickering.
            EnsureTextDeselectedAndCursorAtEndOfText();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            UpdateUserInterface();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Nothing is painted when ControlExtensions.CanPaintDocumentModel returns false.
            if (!ControlExtensions.CanPaintDocumentModel(this))
            {
                return;
            }

            if (!UseOnPaintOverride)
            {
                base.OnPaint(e);
                return;
            }

            var imageTextFormat = new StringFormat
            {
                Trimming = StringTrimming.EllipsisCharacter,
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Near,
                FormatFlags = StringFormatFlags.NoWrap
            };

            using (imageTextFormat)
            using (Brush instructionTextBrush = new SolidBrush(GlobalColors.Frame.ToColor()))
            {
                // The instruction is drawn on one line from the top-left of the client area, cut
                // off with an ellipsis if it is too wide.
                e.Graphics.DrawString(Instruction, this.Font, instructionTextBrush, this.ClientRectangle, imageTextFormat);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            UpdateUserInterface();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Check if registered commands should be executed first (before
            // processing the command key).
            if (commandKeyRegistry.TryProcessCmdKey(keyData, ModifierKeys))
            {
                // Returning true marks the key as handled, so the base TextBox never sees a key
                // that a registered executor took.
                return true;
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void ClearToolStripMenuItemClick(object sender, EventArgs e)
        {
            ExecuteClearCommand();
        }

        private void ContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UpdateContextMenuItemsEnabledStates();
        }

        private void CopyToolStripMenuItemClick(object sender, EventArgs e)
        {
            ExecuteCopyCommand();
        }

        private void CutToolStripMenuItemClick(object sender, EventArgs e)
        {
            ExecuteCutCommand();
        }

        private void DeleteToolStripMenuItemClick(object sender, EventArgs e)
        {
            ExecuteDeleteCommand();
        }

        private void EnsureHandleRecreated()
        {
            // Skips recreation while one is already in progress, so a style sync started during a
            // rebuild does not begin another.
            if (!RecreatingHandle)
            {
                RecreateHandle();
            }
        }

        private void EnsureTextDeselectedAndCursorAtEndOfText()
        {
            this.DeselectAll();
            this.SelectionStart = this.Text.Length;
        }

        private void ExecuteCopyCommand()
        {
            this.Copy();
        }

        private void ExecuteCutCommand()
        {
            this.Cut();
        }

        private void ExecuteDeleteCommand()
        {
            // With no selection the character after the caret is removed: "hello" with the caret
            // at 1 becomes "hllo" with the caret still at 1; with the caret at 5 the end check
            // returns and nothing changes.
            StringBuilder sb = new StringBuilder();
            string text = this.Text;

            int selectionStart = this.SelectionStart;
            int selectionLength = this.SelectionLength;
            if (selectionLength <= 0)
            {
                selectionLength = 1;
            }

            if (selectionStart + selectionLength > text.Length)
            {
                return;
            }

            sb.Append(text.Substring(0, selectionStart));
            sb.Append(text.Substring(selectionStart + selectionLength, text.Length - (selectionStart + selectionLength)));
            this.Text = sb.ToString();
            this.SelectionStart = selectionStart;
        }

        private void ExecutePasteCommand()
        {
            this.Paste();
        }

        private void ExecuteSelectAllCommand()
        {
            this.SelectAll();
        }

        private void PasteToolStripMenuItemClick(object sender, EventArgs e)
        {
            ExecutePasteCommand();
        }

        private void SelectAllToolStripMenuItemClick(object sender, EventArgs e)
        {
            ExecuteSelectAllCommand();
        }

        private void SynchronizeUseOnPaintOverrideWithControlStyleUserPaint()
        {
            // Returns early when the style already matches, so unrelated text or focus changes do
            // not recreate the handle.
            if (this.GetStyle(ControlStyles.UserPaint) == UseOnPaintOverride)
            {
                return;
            }

            this.SetStyle(ControlStyles.UserPaint, UseOnPaintOverride);

            // Handle must be recreated the change control style UserPaint
            // will take effect.
            EnsureHandleRecreated();
        }

        private void UpdateContextMenuItemsEnabledStates()
        {
            // Cut and copy need a selection, and paste needs text on the clipboard.
            clearToolStripMenuItem.Enabled = this.Text.Length > 0;
            cutToolStripMenuItem.Enabled = this.SelectionLength > 0;
            copyToolStripMenuItem.Enabled = this.SelectionLength > 0;
            pasteToolStripMenuItem.Enabled = Clipboard.ContainsText();
        }

        private void UpdateUserInterface()
        {
            SynchronizeUseOnPaintOverrideWithControlStyleUserPaint();

            // Invalidate is always called, because focus or text changes can change what OnPaint
            // draws even when the style stays the same.
            this.Invalidate();
        }
    }
}
