/*
 * Edits the query, pre commands and post commands of each part of a Sql, keeping the changes in
 * the Sql built by the constructor. The constructor lists each part whose data source the cache
 * knows. Choosing a data source or section calls PopulateSql, which fills a read-only box with the
 * generated text and an editable box with the override, or with the generated text when there is
 * none. Each change in the editable box is written straight back to the selected part. Text that
 * matches the generated text clears the override instead. Command lists go to and from text
 * through CommandsToText and TextToCommands, with a blank line between commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// Lets the user override the generated query and its pre and post commands for each data
    /// source. Overrides are written into the parts of the Sql built in the constructor and
    /// returned by Sql.
    /// </summary>
    [DoNotUseOutsideAssembly]
    class EditSqlDialog : Form
    {
        /// <summary>
        /// Built from the constructor argument and edited through the combo items as the user
        /// types. Stays null when only the parameterless constructor runs.
        /// </summary>
        readonly Sql modifiedSql;

        IContainer components;
        Button cancelButton;
        Button okButton;
        Button helpButton;
        ErrorProvider errorProvider;
        ComboBox dataSourceComboBox;
        Label dataSourceLabel;
        TextBox modifiedSqlTextBox;
        Label modifiedSqlLabel;
        Label originalSqlLabel;
        TextBox originalSqlTextBox;
        Button resetButton;
        Panel panel1;
        RadioButton sqlRadioButton;
        RadioButton preRadioButton;
        RadioButton postRadioButton;
        DxpHelpProvider helpProvider;

        public EditSqlDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cache is used only to map each part's DataSourceId to a display name.
        /// </summary>
        public EditSqlDialog(Sql sql, InformationModelCache cache)
            : this()
        {
            modifiedSql = new Sql(sql);
            // A part whose data source is not in the cache gets no combo item, so it cannot be
            // edited here.
            foreach (SqlPart sqlPart in modifiedSql)
            {
                CachedDataSource cachedDataSource = cache.GetCachedElement<CachedDataSource>(sqlPart.DataSourceId);
                if (cachedDataSource != null)
                {
                    dataSourceComboBox.Items.Add(new SqlPartComboBoxItem(sqlPart, cachedDataSource.Name));
                }
            }
            // Setting the index raises SelectedIndexChanged, which fills both text boxes for the
            // last data source.
            dataSourceComboBox.SelectedIndex = dataSourceComboBox.Items.Count - 1;
        }

        void helpButton_Click(object sender, EventArgs e)
        {
            // Uses the help keyword and navigator that InitializeComponent reads from resources
            // for this form.
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        void dataSourceComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            PopulateSql(); 
            // Also enables OK, which nothing in this class disables.
            EnableControls();
        }

        /// <summary>
        /// With no override (an empty command list or a null query), the modified box shows the
        /// generated text, so both boxes start equal. The original box must be set first: setting
        /// the modified box raises TextChanged, which compares the two boxes.
        /// </summary>
        void PopulateSql()
        {
            SqlPart sqlPart = ((SqlPartComboBoxItem)dataSourceComboBox.SelectedItem).Value;
            // All three radio buttons sit in panel1, so one is checked at a time and only one
            // section is filled.
            if (preRadioButton.Checked)
            {
                // On Windows, a generated list ["A", "B"] shows as "A\r\n\r\nB" in both boxes when
                // there is no override.
                originalSqlTextBox.Text = FixNewLine(CommandsToText(sqlPart.GeneratedPreCommands));
                modifiedSqlTextBox.Text = sqlPart.ModifiedPreCommands.Count == 0 ? originalSqlTextBox.Text : FixNewLine(CommandsToText(sqlPart.ModifiedPreCommands));
            }
            if (sqlRadioButton.Checked)
            {
                string sql = FixNewLine(sqlPart.GeneratedQuery);
                originalSqlTextBox.Text = sql;
                modifiedSqlTextBox.Text = sqlPart.ModifiedQuery == null ? sql : FixNewLine(sqlPart.ModifiedQuery);
            }
            if (postRadioButton.Checked)
            {
                originalSqlTextBox.Text = FixNewLine(CommandsToText(sqlPart.GeneratedPostCommands));
                modifiedSqlTextBox.Text = sqlPart.ModifiedPostCommands.Count == 0 ? originalSqlTextBox.Text : FixNewLine(CommandsToText(sqlPart.ModifiedPostCommands));
            }
            // Reset is offered only while the shown section has an override.
            resetButton.Enabled = !IsOriginal;
        }

        /// <summary>
        /// Turns "\n" and "\r\n" into Environment.NewLine so the text box breaks lines, for example
        /// "a\nb" becomes "a\r\nb". Null stays null.
        /// </summary>
        static string FixNewLine(string text)
        {
            // Matching the optional "\r" together with "\n" keeps "\r\n" from becoming "\r\r\n". A
            // lone "\r" is left as it is.
            return text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, @"\r?\n", Environment.NewLine);
        }

        void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires for the button being cleared as well as the one being checked.
            // Each run reads whatever the Checked states are at that moment.
            PopulateSql();
        }

        /// <summary>
        /// Commands are separated by a blank line: ["A", "B"] becomes "A\r\n\r\nB", which
        /// TextToCommands splits back.
        /// </summary>
        static string CommandsToText(ReplaceableList<string> commands)
        {
            if (commands.Count == 0)
            {
                return string.Empty;
            }
            string[] values = new string[commands.Count];
            for (int i = 0; i < commands.Count; ++i)
            {
                values[i] = commands[i];
            }
            return string.Join(Environment.NewLine + Environment.NewLine, values);
        }

        /// <summary>
        /// A null list gives an empty string. Otherwise it joins the commands the same way as the
        /// ReplaceableList overload.
        /// </summary>
        static string CommandsToText(IList<string> commands)
        {
            if (commands == null)
            {
                return "";
            }
            string[] values = new string[commands.Count];
            commands.CopyTo(values, 0);
            return string.Join(Environment.NewLine + Environment.NewLine, values);
        }

        /// <summary>
        /// Splits on a line break, one or more line feeds, then a line break. So "A\r\n\r\nB" gives
        /// ["A", "B"], while "A\r\nB" stays one command. Null or empty text gives an empty list,
        /// which means no override.
        /// </summary>
        static IList<string> TextToCommands(string text)
        {
            // The "+" applies only to the last character of the escaped newline. So
            // "A\r\n\r\n\r\nB" gives ["A", "\r\nB"], and "A\r\n\r\n" gives ["A", ""].
            // Whitespace-only text is not empty and becomes one command.
            return string.IsNullOrEmpty(text)
                ? new List<string>()
                : System.Text.RegularExpressions.Regex.Split(text, System.Text.RegularExpressions.Regex.Escape(Environment.NewLine) + "+" + System.Text.RegularExpressions.Regex.Escape(Environment.NewLine));
        }

        /// <summary>
        /// Also runs when PopulateSql sets the box. Text equal to the generated text clears the
        /// override instead of storing it, so IsOriginal stays true.
        /// </summary>
        void modifiedSqlTextBox_TextChanged(object sender, EventArgs e)
        {
            // Every handler here casts SelectedItem, so it relies on a data source being selected.
            SqlPart sqlPart = ((SqlPartComboBoxItem)dataSourceComboBox.SelectedItem).Value;

            if (preRadioButton.Checked)
            {
                // Typing a change and then deleting it back to the generated text clears the
                // override, so the part again counts as unmodified.
                if (originalSqlTextBox.Text == modifiedSqlTextBox.Text)
                {
                    sqlPart.ModifiedPreCommands.Clear();
                }
                else
                {
                    ((ReplaceableCollection<string>)sqlPart.ModifiedPreCommands).Replace(TextToCommands(modifiedSqlTextBox.Text));
                }
            }
            if (sqlRadioButton.Checked)
            {
                if (originalSqlTextBox.Text == modifiedSqlTextBox.Text)
                {
                    sqlPart.ModifiedQuery = null;
                }
                else
                {
                    // Stored as typed, with Environment.NewLine line breaks. It is not converted
                    // back to the generated text's line endings.
                    sqlPart.ModifiedQuery = modifiedSqlTextBox.Text;
                }
            }
            if (postRadioButton.Checked)
            {
                if (originalSqlTextBox.Text == modifiedSqlTextBox.Text)
                {
                    sqlPart.ModifiedPostCommands.Clear();
                }
                else
                {
                    ((ReplaceableCollection<string>)sqlPart.ModifiedPostCommands).Replace(TextToCommands(modifiedSqlTextBox.Text));
                }
            }
            resetButton.Enabled = !IsOriginal;
        }

        /// <summary>
        /// When neither pre nor post is checked, the query section is shown.
        /// </summary>
        bool IsOriginal
        {
            get
            {
                SqlPart sqlPart = ((SqlPartComboBoxItem)dataSourceComboBox.SelectedItem).Value;
                if (preRadioButton.Checked)
                {
                    return sqlPart.ModifiedPreCommands.Count == 0;
                }
                if (postRadioButton.Checked)
                {
                    return sqlPart.ModifiedPostCommands.Count == 0;
                }
                return sqlPart.ModifiedQuery == null;
            }
        }

        public Sql Sql
        {
            // Edits are applied as they are typed, so this object holds them no matter which
            // button closed the dialog.
            get { return modifiedSql; }
        }

        void resetButton_Click(object sender, EventArgs e)
        {
            // Clears only the override of the section shown. The other sections and the other data
            // sources keep theirs.
            SqlPart sqlPart = ((SqlPartComboBoxItem) dataSourceComboBox.SelectedItem).Value;
            if (preRadioButton.Checked)
            {
                sqlPart.ModifiedPreCommands.Clear();
            }
            if (sqlRadioButton.Checked)
            {
                sqlPart.ModifiedQuery = null;
            }
            if (postRadioButton.Checked)
            {
                sqlPart.ModifiedPostCommands.Clear();
            }
            // Refills both boxes with the generated text, which also disables the reset button.
            PopulateSql();
        }

        void EnableControls()
        {
            // Reads the override state of the part now selected, so Reset follows a change of data
            // source.
            resetButton.Enabled = !IsOriginal;
            okButton.Enabled = true;
        }

        void modifiedSqlTextBox_Enter(object sender, EventArgs e)
        {
            // With no accept button, Enter typed in the box does not press OK. Leave restores it.
            AcceptButton = null;
        }

        void modifiedSqlTextBox_Leave(object sender, EventArgs e)
        {
            // Pairs with the Enter handler, so Enter confirms the dialog again once focus leaves
            // the box.
            AcceptButton = okButton;
        }

        /// <summary>
        /// components owns the error provider, so disposing it releases that provider along with
        /// the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, taking their text and layout from the form's resources.
        /// sqlRadioButton is checked before its CheckedChanged handler is attached, so PopulateSql
        /// does not run while the combo is still empty.
        /// </summary>
        void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EditSqlDialog));
            cancelButton = new Button();
            okButton = new Button();
            helpButton = new Button();
            originalSqlLabel = new Label();
            originalSqlTextBox = new MultilineTextbox();
            errorProvider = new ErrorProvider(components);
            dataSourceComboBox = new ComboBox();
            dataSourceLabel = new Label();
            modifiedSqlTextBox = new MultilineTextbox();
            modifiedSqlLabel = new Label();
            resetButton = new Button();
            panel1 = new Panel();
            postRadioButton = new RadioButton();
            sqlRadioButton = new RadioButton();
            preRadioButton = new RadioButton();
            helpProvider = new DxpHelpProvider();
            ((ISupportInitialize)errorProvider).BeginInit();
            panel1.SuspendLayout();
            SuspendLayout();
            // cancelButton
            resources.ApplyResources(cancelButton, "cancelButton");
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Name = "cancelButton";
            cancelButton.UseVisualStyleBackColor = true;
            // okButton
            resources.ApplyResources(okButton, "okButton");
            okButton.DialogResult = DialogResult.OK;
            okButton.Name = "okButton";
            okButton.UseVisualStyleBackColor = true;
            // helpButton
            resources.ApplyResources(helpButton, "helpButton");
            helpButton.Name = "helpButton";
            helpButton.UseVisualStyleBackColor = true;
            helpButton.Click += helpButton_Click;
            // originalSqlLabel
            resources.ApplyResources(originalSqlLabel, "originalSqlLabel");
            originalSqlLabel.Name = "originalSqlLabel";
            // originalSqlTextBox
            resources.ApplyResources(originalSqlTextBox, "originalSqlTextBox");
            originalSqlTextBox.Name = "originalSqlTextBox";
            originalSqlTextBox.ReadOnly = true;
            // errorProvider
            errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            errorProvider.ContainerControl = this;
            // dataSourceComboBox
            dataSourceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            dataSourceComboBox.FormattingEnabled = true;
            resources.ApplyResources(dataSourceComboBox, "dataSourceComboBox");
            dataSourceComboBox.Name = "dataSourceComboBox";
            dataSourceComboBox.SelectedIndexChanged += dataSourceComboBox_SelectedIndexChanged;
            // dataSourceLabel
            resources.ApplyResources(dataSourceLabel, "dataSourceLabel");
            dataSourceLabel.Name = "dataSourceLabel";
            // modifiedSqlTextBox
            modifiedSqlTextBox.AllowDrop = true;
            resources.ApplyResources(modifiedSqlTextBox, "modifiedSqlTextBox");
            modifiedSqlTextBox.Name = "modifiedSqlTextBox";
            modifiedSqlTextBox.TextChanged += modifiedSqlTextBox_TextChanged;
            modifiedSqlTextBox.Leave += modifiedSqlTextBox_Leave;
            modifiedSqlTextBox.Enter += modifiedSqlTextBox_Enter;
            // modifiedSqlLabel
            resources.ApplyResources(modifiedSqlLabel, "modifiedSqlLabel");
            modifiedSqlLabel.Name = "modifiedSqlLabel";
            // resetButton
            resources.ApplyResources(resetButton, "resetButton");
            resetButton.Name = "resetButton";
            resetButton.UseVisualStyleBackColor = true;
            resetButton.Click += resetButton_Click;
            // panel1
            panel1.Controls.Add(postRadioButton);
            panel1.Controls.Add(sqlRadioButton);
            panel1.Controls.Add(preRadioButton);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // postRadioButton
            resources.ApplyResources(postRadioButton, "postRadioButton");
            postRadioButton.Name = "postRadioButton";
            postRadioButton.UseVisualStyleBackColor = true;
            postRadioButton.CheckedChanged += radioButton_CheckedChanged;
            // sqlRadioButton
            resources.ApplyResources(sqlRadioButton, "sqlRadioButton");
            sqlRadioButton.Checked = true;
            sqlRadioButton.Name = "sqlRadioButton";
            sqlRadioButton.TabStop = true;
            sqlRadioButton.UseVisualStyleBackColor = true;
            sqlRadioButton.CheckedChanged += radioButton_CheckedChanged;
            // preRadioButton
            resources.ApplyResources(preRadioButton, "preRadioButton");
            preRadioButton.Name = "preRadioButton";
            preRadioButton.UseVisualStyleBackColor = true;
            preRadioButton.CheckedChanged += radioButton_CheckedChanged;
            // helpProvider
            resources.ApplyResources(helpProvider, "helpProvider");
            // EditSqlDialog
            AcceptButton = okButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            Controls.Add(panel1);
            Controls.Add(resetButton);
            Controls.Add(originalSqlTextBox);
            Controls.Add(modifiedSqlTextBox);
            Controls.Add(dataSourceLabel);
            Controls.Add(dataSourceComboBox);
            Controls.Add(helpButton);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            Controls.Add(modifiedSqlLabel);
            Controls.Add(originalSqlLabel);
            helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            MinimizeBox = false;
            Name = "EditSqlDialog";
            helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            ((ISupportInitialize)errorProvider).EndInit();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// The combo box displays ToString, so the data source name is listed while Value keeps the
        /// part being edited.
        /// </summary>
        class SqlPartComboBoxItem
        {
            /// <summary>
            /// The part shared with modifiedSql, so edits made through Value change the Sql the
            /// dialog returns.
            /// </summary>
            readonly SqlPart part;
            readonly string displayName;

            public SqlPartComboBoxItem(SqlPart part, string displayName)
            {
                this.part = part;
                this.displayName = displayName;
            }

            /// <summary>
            /// The combo box shows this text, which is the cached data source name.
            /// </summary>
            public override string ToString()
            {
                return displayName;
            }

            public SqlPart Value
            {
                get { return part; }
            }
        }
    }
}
