/*
 * Filters a collection of INamable values by a pattern typed into a TextBox, and shows a
 * placeholder in frame color while the box is empty and unfocused. Each text change restarts a
 * timer. When the timer ticks, or when the box loses focus, OnSearchUpdated copies the box text
 * into searchPattern and raises SearchChanged if the text differs. Listeners then call
 * GetFilteredValues. The hasUserData flag keeps the placeholder text from ever being taken as a
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    internal class SearchProvider<T> : Component where T : INamable
    {
        private readonly TextBox searchTextBox;
        private Timer timer;
        private IEnumerable<T> allValues;
        /// <summary>
        /// False while the box shows the placeholder; in that state OnSearchUpdated ignores
        /// whatever text the box holds.
        /// </summary>
        private bool hasUserData;
        /// <summary>
        /// The pattern last taken from the box; the box text is compared with it to decide whether
        /// SearchChanged fires.
        /// </summary>
        private string searchPattern;

        public SearchProvider(TextBox textBox, IEnumerable<T> allValues)
        {
            this.timer = new Timer();
            // Debounce delay in milliseconds: each keystroke restarts the timer, so a search runs
            // only after 250 ms without typing.
            this.timer.Interval = 250;
            this.timer.Tick += Timer_Tick;

            this.searchTextBox = textBox;
            this.searchTextBox.Enter += SearchTextBox_Enter;
            this.searchTextBox.Leave += SearchTextBox_Leave;
            this.searchTextBox.TextChanged += SearchTextBox_TextChanged;

            this.allValues = allValues;
            this.searchPattern = searchTextBox.Text;
            SetSearchText(searchTextBox.ContainsFocus);
        }

        public SearchProvider(TextBox textBox)
            : this(textBox, new T[0])
        {
        }

        public event EventHandler SearchChanged;

        public int TimerInterval
        {
            get { return this.timer.Interval; }
            set { this.timer.Interval = value; }
        }

        public void SetValues(IEnumerable<T> allValues)
        {
            this.allValues = allValues;
            // Clearing the pattern before OnSearchUpdated means that, if the box holds user text
            // such as "abc", that text is taken again and SearchChanged fires; with the
            // placeholder showing, the pattern stays empty and no event fires.
            this.searchPattern = string.Empty;
            OnSearchUpdated();
            SetSearchText(searchTextBox.ContainsFocus);
        }

        public IEnumerable<T> GetAllValues()
        {
            return allValues;
        }

        public IEnumerable<T> GetFilteredValues()
        {
            // The trimmed pattern goes through FixColumnSearchExpression; if that leaves it empty,
            // the unfiltered allValues enumerable itself is returned.
            string pattern = ExpressionParser.FixColumnSearchExpression(string.IsNullOrEmpty(searchPattern) ? string.Empty : searchPattern.Trim());
            return string.IsNullOrEmpty(pattern) ? allValues : SearchableCollection.FindAll(pattern, allValues);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this.timer != null)
            {
                this.timer.Dispose();
                this.timer = null;
            }
        }

        private void OnSearchUpdated()
        {
            if (hasUserData && searchTextBox.Text != searchPattern)
            {
                searchPattern = searchTextBox.Text;
                if (SearchChanged != null)
                {
                    SearchChanged(this, EventArgs.Empty);
                }
            }
        }

        private void SetSearchText(bool hasFocus)
        {
            // The placeholder is shown only when there is no pattern and no focus; on focus the
            // box gets the pattern back, which is empty text if nothing was typed.
            if (searchPattern.Length == 0 && !hasFocus)
            {
                hasUserData = false;
                // Assigning the placeholder raises TextChanged and starts the timer, but
                // hasUserData is already false, so the tick does not treat it as a search.
                searchTextBox.Text = Resources.TypeToSearch;
                searchTextBox.ForeColor = GlobalColors.Frame.ToColor();
            }
            else
            {
                hasUserData = true;
                searchTextBox.Text = searchPattern;
                searchTextBox.ForeColor = Color.Black;
            }
        }

        private void SearchTextBox_Enter(object sender, EventArgs e)
        {
            SetSearchText(true);
        }

        private void SearchTextBox_Leave(object sender, EventArgs e)
        {
            // Any pending search is flushed at once before the placeholder may come back, so the
            // last typed text does not wait for the timer.
            OnSearchUpdated();
            SetSearchText(false);
        }

        private void SearchTextBox_TextChanged(object sender, EventArgs e)
        {
            timer.Stop();
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            OnSearchUpdated();
        }
    }
}
