/*
 * Base for drop-down lists whose entries wrap a typed value together with a display text.
 * FillAndSet rebuilds the entries from a derived class's GetComboBoxItems and selects the one that
 * EqualItem matches to the wanted value; when none matches, it inserts a placeholder at the top.
 * GetErrorProviderText must run after FillAndSet, because it reads the editing context stored
 * there. It maps that context and the current selection to a message, or to null when there is
 * nothing to report.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Internal;
using P = Elteno.Dxp.Automation.Tasks.Properties;
using S = Elteno.Dxp.Automation.Tasks.Views.Properties;

namespace Elteno.Dxp.Automation.Tasks.Views.SubControls
{
	[DoNotUseOutsideAssembly]
	internal abstract class BaseComboBox<T> : ComboBox
	{
		/// <summary>
		/// Set only by FillAndSet; GetErrorProviderText passes it on to GetContextBasedError.
		/// </summary>
		private TaskEditingContext context;
		private readonly string selectItemResourceText;
		private readonly string notFoundResourceText;
		private readonly string noItemSelectedResourceText;
		private readonly string noItemToSelectResourceText;

		protected BaseComboBox(string selectItemResourceText, string notFoundResourceText, string noItemSelectedResourceText, string noItemToSelectResourceText)
		{
			this.selectItemResourceText = selectItemResourceText;
			this.notFoundResourceText = notFoundResourceText;
			this.noItemSelectedResourceText = noItemSelectedResourceText;
			this.noItemToSelectResourceText = noItemToSelectResourceText;
		}

		internal ComboBoxItem SelectedItem
		{
			get
			{
				return base.SelectedItem as ComboBoxItem;
			}
		}

		internal T SelectedData
		{
			get
			{
				return this.SelectedItem == null ? this.NullItem : this.SelectedItem.Data;
			}
		}

		protected abstract T NullItem { get; }

		protected abstract bool EqualItem(T first, T second);

		protected abstract List<ComboBoxItem> GetComboBoxItems(TaskEditingContext context);

		protected virtual string GetContextBasedError(TaskEditingContext context)
		{
			if (context.Application.Document != null)
			{
				return null;
			}

			return P.Resources.NoAnalysisLoaded;
		}

		/// <summary>
		/// toSet must not be null, because its Data is compared against every entry. If several
		/// entries match, the last one stays selected.
		/// </summary>
		public void FillAndSet(TaskEditingContext context, ComboBoxItem toSet)
		{
			this.context = context;
			this.Items.Clear();
			int selectedIndex = -1;
			foreach (ComboBoxItem item in this.GetComboBoxItems(context))
			{
				int index = this.Items.Add(item);
				if (this.EqualItem(item.Data, toSet.Data))
				{
					selectedIndex = index;
				}
			}

			// The placeholder goes to index 0 only when nothing matched, so the insert shifts no
			// recorded index. Example: entries A and B with wanted value C give "C" plus the
			// not-found text at index 0, then A and B, and index 0 is selected.
			if (selectedIndex < 0)
			{
				if (this.EqualItem(toSet.Data, this.NullItem))
				{
					this.Items.Insert(0, new ComboBoxItem(this.NullItem, string.Empty, this.selectItemResourceText, true));
				}
				else
				{
					this.Items.Insert(
						0, new ComboBoxItem(toSet.Data, toSet.Name, toSet.Name + " " + this.notFoundResourceText, false, true));
				}

				selectedIndex = 0;
			}

			this.SelectedIndex = selectedIndex;
		}

		/// <summary>
		/// Checks run in this order: a context error wins, then no selection, then a not-found
		/// placeholder, which reports nothing. Last comes the empty placeholder: if it is the only
		/// entry (Count 1), the list has nothing to offer; otherwise nothing has been chosen yet.
		/// </summary>
		public string GetErrorProviderText()
		{
			ComboBoxItem item = this.SelectedItem;
			string error = this.GetContextBasedError(this.context);
			if (error != null)
			{
				return error;
			}
			else if (item == null)
			{
				return this.noItemSelectedResourceText;
			}
			else if (item.IsNotFoundDefaultItem)
			{
				return null;
			}
			else if (item.IsNoSelectedItem)
			{
				error = this.Items.Count <= 1 ? this.noItemToSelectResourceText : this.noItemSelectedResourceText;
			}

			return error;
		}

		internal class ComboBoxItem
		{
			public ComboBoxItem(T data, string name)
				: this(data, name, name)
			{
			}

			public ComboBoxItem(T data, string name, string displayName, bool isNoSelectedItem = false, bool isNotFoundDefaultItem = false)
			{
				this.Data = data;
				this.Name = name ?? string.Empty;
				this.DisplayName = displayName ?? string.Empty;
				this.IsNoSelectedItem = isNoSelectedItem;
				this.IsNotFoundDefaultItem = isNotFoundDefaultItem;
			}

			public T Data { get; private set; }

			public string Name { get; private set; }

			public bool IsNoSelectedItem { get; private set; }

			public bool IsNotFoundDefaultItem { get; private set; }

			private string DisplayName { get; set; }

			public override string ToString()
			{
				return this.DisplayName;
			}
		}
	}
}
