/*
 * Gives menu items and dialog controls access keys, the &-marked letters, with no two items at one
 * level sharing one. Each public entry point wraps its tool strip items or controls in Wrapper
 * objects so that menu items and controls share one Text interface. It then passes them to the
 * private worker. The worker first keeps each existing unused key and strips every duplicate. It
 * then picks a letter for each item that lacks one, adding a "(&X)" suffix under the ja-JP, ko-KR
 * and zh-CN UI cultures. The returned set of lowercased keys can be fed into a later call, as the
 * tab control overload does.
 */
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Elteno.Dxp.Forms.Framework.Utilities
{
	internal static class AccessKeyHelper
	{
		public static Elteno.Dxp.Internal.Utilities.Collections.Set<Char> HandleDuplicateAndMissingAccessKeys(ToolStrip toolStrip)
		{
			return HandleDuplicateAndMissingAccessKeys(Wrap(toolStrip.Items));
		}

		public static Elteno.Dxp.Internal.Utilities.Collections.Set<Char> HandleDuplicateAndMissingAccessKeys(ToolStripItemCollection items)
		{
			return HandleDuplicateAndMissingAccessKeys(Wrap(items));
		}

		/// <summary>
		/// Only the given controls and their descendants are considered. The form is used to
		/// recognise its accept and cancel buttons.
		/// </summary>
		public static Elteno.Dxp.Internal.Utilities.Collections.Set<Char> HandleDuplicateAndMissingAccessKeys(Form form, params Control[] controlHierarchy)
		{
			List<Wrapper> wrappers = new List<Wrapper>();
			for (int i=0; i<controlHierarchy.Length; i++)
			{
				Control control = controlHierarchy[i];
				Wrap(form, wrappers, control);
			}
			return HandleDuplicateAndMissingAccessKeys(wrappers, null);
		}

		/// <summary>
		/// Each top-level control of the form is wrapped with its descendants unless it is in the
		/// ignore list. Nested controls are not matched against that list.
		/// </summary>
		public static Elteno.Dxp.Internal.Utilities.Collections.Set<Char> HandleDuplicateAndMissingAccessKeysExceptSpecified(Form form, params Control[] controlsToIgnore)
		{
			List<Control> controlsToIgnoreAsList = new List<Control>(controlsToIgnore);
			List<Wrapper> wrappers = new List<Wrapper>();
			for (int i=0; i<form.Controls.Count; i++)
			{
				Control control = form.Controls[i];
				if (!controlsToIgnoreAsList.Contains(control))
				{
					Wrap(form, wrappers, control);
				}
			}
			return HandleDuplicateAndMissingAccessKeys(wrappers, null);
		}

		/// <summary>
		/// Keys in usedAccessKeys are treated as taken, so tab page contents avoid keys already
		/// chosen elsewhere on the form.
		/// </summary>
		public static Elteno.Dxp.Internal.Utilities.Collections.Set<Char> HandleDuplicateAndMissingAccessKeysForTabControl(Form form, Elteno.Dxp.Internal.Utilities.Collections.Set<Char> usedAccessKeys, TabControl tabControl)
		{
			List<Wrapper> wrappers = new List<Wrapper>();
			for (int i=0; i<tabControl.Controls.Count; i++)
			{
				Control control = tabControl.Controls[i];
				Wrap(form, wrappers, control);
			}
			return HandleDuplicateAndMissingAccessKeys(wrappers, usedAccessKeys);
		}

		/// <summary>
		/// Recursively yields the direct children of type T first, then all matches found further
		/// down each child's subtree.
		/// </summary>
		public static IEnumerable<T> FindAllChildrenByType<T>(Control control)
		{
			IEnumerable<Control> controls = control.Controls.Cast<Control>();
			return controls.OfType<T>().Concat(controls.SelectMany<Control, T>(ctrl => FindAllChildrenByType<T>(ctrl)));
		}

		/// <summary>
		/// Returns the index of the first single '&amp;' that has a character after it, or -1. For
		/// "Save &amp;As" it returns 5. For "A&amp;&amp;B" it returns -1, because a doubled
		/// ampersand is a literal. A trailing '&amp;' is also ignored.
		/// </summary>
		internal static Int32 FindAccessKeyIndex(String text)
		{
			for (int i = 0; i<text.Length; i++)
			{
				if (text[i] == '&' && (i == text.Length-1 || text[i+1] != '&') && (i == 0 || text[i-1] != '&'))
				{
					if (i < text.Length - 1)
					{
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Accepts the letters a to z in either case and a fixed set of accented letters. Digits,
		/// spaces and punctuation are rejected.
		/// </summary>
		internal static Boolean IsLegalAccessKey(Char c)
		{
			Char lowerCaseChar = Char.ToLowerInvariant(c);

			if (lowerCaseChar < 'a' || lowerCaseChar > 'z')
			{
				switch (lowerCaseChar)
				{
					case 'É':
					case 'é': // coupter 'accent aigu'
					case 'è': // coupter 'accent grave'   
					case 'ç': // coupter 'cedille'
					case 'à': // coupter 'accent grave'
					case 'á':
					case 'í': // coupter 'accent aigu'
					case 'ì': // coupter 'accent grave'
					case 'ú': // coupter 'accent aigu'
					case 'Ú':
					case 'Ü':
					case 'ü':
					case 'ß':
					case 'Ä':
					case 'ä':
					case 'Ö':
					case 'ö':

						return true;
					default:
						return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Any exact TabControl or ColumnSelectorComboBox is skipped together with its whole
		/// subtree. The children of an invisible control are not visited.
		/// </summary>
		private static void Wrap(Form form, List<Wrapper> items, Control control)
		{
			if (control == null || control.GetType() == typeof(TabControl) || control is Elteno.Dxp.Forms.Data.ColumnSelectorComboBox)
			{
				return;
			}
			Wrapper wrapper;
			if (TryWrap(form, control, out wrapper))
			{
				// A high-priority wrapper goes to the front. The later OrderBy is stable, so it
				// stays ahead of any item that sorts as equal to it.
				if (wrapper.HasHighPriority())
				{
					items.Insert(0, wrapper);
				}
				else
				{
					items.Add(wrapper);
				}
			}
			foreach (Control c in control.Controls)
			{
				if(control.Visible)
				{
					Wrap(form, items, c);
				}
			}
		}

		/// <summary>
		/// A control qualifies only when it is visible and has text. Labels qualify only when they
		/// already have an access key. Buttons, check boxes and radio buttons qualify even without
		/// one, except the form's accept or cancel button, which must already have a key.
		/// </summary>
		private static Boolean TryWrap(Form form, Control control, out Wrapper wrapper)
		{
			wrapper = null;
			Boolean hasAccessKey = FindAccessKeyIndex(control.Text) >= 0;
			Boolean isAcceptButtonOrCancelButton = form.AcceptButton == control || form.CancelButton == control;
			// Don't consider access keys on for instance labels if the labels are not visible or if they have empty text 
			if(control.Visible && !String.IsNullOrEmpty(control.Text))
			{
				// We don't want to consider access keys connected to for instance Accept- or Cancel buttons unless they already have an access key.
				if ((!isAcceptButtonOrCancelButton) || (hasAccessKey && isAcceptButtonOrCancelButton))
				{
					// We are only handling a few visible types,
					if ((control is System.Windows.Forms.Label && hasAccessKey) ||
						control is System.Windows.Forms.Button ||
						control is System.Windows.Forms.CheckBox ||
						control is System.Windows.Forms.RadioButton)
					{
						wrapper = new ControlWrapper(control);
					}
				}
			}
			return wrapper != null;
		}

		/// <summary>
		/// Makes sure all menu items have access keys.
		/// </summary>
		private static Elteno.Dxp.Internal.Utilities.Collections.Set<Char> HandleDuplicateAndMissingAccessKeys(List<Wrapper> items, Elteno.Dxp.Internal.Utilities.Collections.Set<Char> alreadyUsedAccessKeys = null)
		{
			// Sorts ascending by the number of distinct legal letters, then by text length. Items
			// with the fewest usable letters are handled first and get first pick of the free
			// keys.
			items = items.OrderBy(x => x, Comparer<Wrapper>.Create(
																					(w1, w2) =>
																					{
																						var wonKeysCountOrdering = w1.Text.Where(IsLegalAccessKey).Distinct().Count().CompareTo(w2.Text.Where(IsLegalAccessKey).Distinct().Count());

																						return wonKeysCountOrdering != 0 ? wonKeysCountOrdering : w1.Text.Length.CompareTo(w2.Text.Length);
																					}
																				   )
							                ).ToList();
			// Get list of access keys already used, probably os the form and parent items.
			Elteno.Dxp.Internal.Utilities.Collections.Set<Char> accessKeysUsed = alreadyUsedAccessKeys == null ? new Elteno.Dxp.Internal.Utilities.Collections.Set<Char>() : new Elteno.Dxp.Internal.Utilities.Collections.Set<Char>(alreadyUsedAccessKeys);

			List<Wrapper> wrappersWithoutAccessKeys = new List<Wrapper>();
			Int32 indexOfFirstWrapperWithoutAccessKey = 0;
			String currentCultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
			// These three UI cultures get a parenthesised Latin key appended instead of a letter
			// marked inside the text.
			Boolean localizedAccessKeyExist = currentCultureName == "ja-JP" || currentCultureName == "ko-KR" || currentCultureName == "zh-CN";

			foreach (Wrapper wrapper in items)
			{
				String text = wrapper.Text.Trim();
				if (!String.IsNullOrEmpty(text))
				{
					List<Wrapper> dropDown;
					if (wrapper.TryGetDropDown(out dropDown))
					{
						// The drop-down's keys are resolved independently with an empty used set,
						// because a submenu's keys only need to be unique within that submenu.
						HandleDuplicateAndMissingAccessKeys(dropDown);
					}
					Int32 accessKeyIndex = FindAccessKeyIndex(text);
					// Having no access key isn't an error, we just need to assign new characters below
					if (accessKeyIndex < 0)
					{
						wrappersWithoutAccessKeys.Add(wrapper);
						continue;
					}

					// Keys are compared in lowercase, so "&Save" and "&sort" collide.
					Char candidate = Char.ToLowerInvariant(text[accessKeyIndex + 1]);
					if (accessKeysUsed.Contains(candidate))
					{
						// if text is 'Aaaa (&a)', set to 'Aaaa (a)', remove the access key
						// Otherwise just remove the access key
						if (localizedAccessKeyExist && accessKeyIndex > 0 && text.Substring(accessKeyIndex - 1, 1) == "(" && accessKeyIndex < text.Length - 2 && text.Substring(accessKeyIndex + 2, 1) == ")")
						{
							// Removes the whole "(&x)" group. For "Aaaa (&a)", the key index is 6,
							// and Remove(5, 4) leaves "Aaaa ".
							wrapper.Text = wrapper.Text.Remove(accessKeyIndex -1, 4);
						}
						else
						{
							wrapper.Text = text.Remove(accessKeyIndex, 1);
						}
						// We want to sort them outselves below.
						wrappersWithoutAccessKeys.Insert(indexOfFirstWrapperWithoutAccessKey, wrapper);
						indexOfFirstWrapperWithoutAccessKey++;
						continue;
					}

					// Text had a valid and unused access key, nothing more to do.
					accessKeysUsed.Add(candidate);
				}
			}
			// Now, if we have missing accesskeys - find legal (and unused if possible) ones for them.
			if (wrappersWithoutAccessKeys.Count == 0)
			{
				return accessKeysUsed;
			}

			// This range and the counter are used only by the localized branch. The counter is not
			// reset between wrappers, so each search resumes after the last letter handed out.
			Char potentialAccessKey = 'A';
			Char lastPossibleAccessKey = 'Z';
			Int32 accessKeyNumber = 0;

			foreach (Wrapper wrapper in wrappersWithoutAccessKeys)
			{
				String text = wrapper.Text.Trim();

				Boolean accessKeyWasFound = false;
				// Marks the first letter of the trimmed text that is legal and unused. For
				// example, "Open" with 'o' already used becomes "O&pen".
				for (int i=0; i<text.Length; i++)
				{
					Char c = Char.ToLowerInvariant(text[i]);
					if (IsLegalAccessKey(c) && !accessKeysUsed.Contains(c))
					{
						wrapper.Text = text.Insert(i, "&");
						accessKeysUsed.Add(c);
						accessKeyWasFound = true;
						break;
					}
				}
				// The fallback runs only when every legal letter in the text is taken. It strips a
				// trailing "...", "…", ":" or "：" so the key can be placed before it.
				if (!accessKeyWasFound)
				{
					// Item ends with '...'?
					Boolean endsWithMoreDotDotDot = text.EndsWith("...", StringComparison.Ordinal);
					// Text ends with colon?
					Boolean endsWithSemicolon = text.EndsWith(":", StringComparison.Ordinal);
					// Text ends with full width colon?
					Boolean endsWithColon = text.EndsWith("：", StringComparison.Ordinal);

					if (endsWithMoreDotDotDot)
					{
						text = text.Remove(text.Length - 3);
					}
					else if (text.EndsWith("…", StringComparison.Ordinal))
					{
						endsWithMoreDotDotDot = true;
						text = text.Remove(text.Length - 1);
					}
					else if (endsWithSemicolon || endsWithColon)
					{
						text = text.Remove(text.Length - 1);
					}

					// An old "(X)" suffix is removed so that the new "(&X)" replaces it instead of
					// being added next to it.
					if (localizedAccessKeyExist && text.Length > 3 && text[text.Length - 3] == '(' && Char.IsLetter(text[text.Length - 2]) && text[text.Length - 1] == ')')
					{
						// Remove the localized access key
						text = text.Remove(text.Length - 3);
					}

					// Get a new access key that hasn't been used yet.
					Char theFinalAccessKey = potentialAccessKey;
					int indexOfAccessKey = 0;
					if (localizedAccessKeyExist)
					{
						Boolean allAccessKeysTried = false;
						do
						{
							// Walks from 'A' upward, skipping letters whose lowercase form is
							// used. With 'a' used, the walk yields 'B' and leaves the counter at
							// 2.
							theFinalAccessKey = (Char) (potentialAccessKey + accessKeyNumber);
							accessKeyNumber++;
							// The search gives up once the counter passes 25, the span from 'A' to
							// 'Z'. The key is then not recorded as used.
							if (accessKeyNumber > lastPossibleAccessKey - potentialAccessKey)
							{
								accessKeyNumber = 0;
								allAccessKeysTried = true;
								break;
							}
						}
						while (accessKeysUsed.Contains(Char.ToLowerInvariant(theFinalAccessKey)));
						if (!allAccessKeysTried)
						{
							accessKeysUsed.Add(Char.ToLowerInvariant(theFinalAccessKey));
						}
					}
					else
					{
						Boolean accessKeyWasNotFound = false;
						// Without a localized suffix, the first legal letter is reused even though
						// it is already taken, so this item shares a key with another.
						for (int i = 0; i < text.Length; i++)
						{
							theFinalAccessKey = text.Substring(i, 1).First();
							if (IsLegalAccessKey(theFinalAccessKey))
							{
								accessKeyWasNotFound = true;
								indexOfAccessKey = i;
								break;
							}
						}
						if(!accessKeyWasNotFound)
						{
							// This item has no legal letter, so it is skipped and receives no
							// access key.
							continue;
						}
					}

					// The removed ending is put back, and "..." is always restored as the single
					// "…" character. For example, "Open..." with all of its letters used becomes
					// "&Open…".
					String dotDotDotString = endsWithMoreDotDotDot ? "…" : endsWithSemicolon ? ":" : endsWithColon ? "：" : String.Empty;
					if (localizedAccessKeyExist)
					{
						wrapper.Text = text + "(&" + theFinalAccessKey + ")" + dotDotDotString;
					}
					else
					{
						String textBeforeAccessKey = indexOfAccessKey == 0 ? String.Empty : text.Substring(0, indexOfAccessKey);
						String textAfterAccessKey = text.Substring(indexOfAccessKey);
						wrapper.Text = textBeforeAccessKey + "&" + textAfterAccessKey + dotDotDotString;
					}
				}
			}
			return accessKeysUsed;
		}

		/// <summary>
		/// Separators, hosted controls and unavailable items are left out, so they neither receive
		/// nor reserve a key.
		/// </summary>
		private static List<Wrapper> Wrap(ToolStripItemCollection items)
		{
			List<Wrapper> wrappers = new List<Wrapper>();
			foreach (ToolStripItem item in items)
			{
				if (!(item is ToolStripSeparator || item is ToolStripControlHost || !item.Available))
				{
					wrappers.Add(new ToolStripItemWrapper(item));
				}
			}
			return wrappers;
		}

		/// <summary>
		/// Gives menu items and controls one Text to read and write. By default it reports no
		/// drop-down and no priority.
		/// </summary>
		private abstract class Wrapper
		{
			public abstract String Text { get; set; }
			public virtual Boolean TryGetDropDown(out List<Wrapper> wrappers)
			{
				wrappers = null;
				return false;
			}
			public virtual Boolean HasHighPriority()
			{
				return false;
			}
		}

		private abstract class Wrapper<T> : Wrapper
		{
			private readonly T item;
			protected Wrapper(T item)
			{
				this.item = item;
			}

			protected T Item
			{
				get { return item; }
			}
		}

		private class ToolStripItemWrapper : Wrapper<ToolStripItem>
		{
			private readonly List<Wrapper> dropDown;

			public ToolStripItemWrapper(ToolStripItem item) : base(item)
			{
				// The drop-down items are wrapped once, here, through the same filtering Wrap.
				// Items added to the drop-down afterwards are not seen.
				ToolStripDropDownItem ddItem = item as ToolStripDropDownItem;
				if (ddItem != null && ddItem.DropDown != null && ddItem.DropDown.Items.Count > 0)
				{
					dropDown = Wrap(ddItem.DropDown.Items);
				}
			}
			
			public override String Text
			{
				get { return Item.Text; }
				set { Item.Text = value; }
			}
			
			public override Boolean TryGetDropDown(out List<Wrapper> wrappers)
			{
				wrappers = dropDown;
				return dropDown != null;
			}

			public override string ToString()
			{
				return Text;
			}
		}

		private class ControlWrapper : Wrapper<Control>
		{
			public ControlWrapper(Control item) : base(item)
			{
			}

			public override String Text
			{
				get { return Item.Text; }
				set { Item.Text = value; }
			}

			/// <summary>
			/// Only a control named "helpButton" is placed at the front.
			/// </summary>
			public override Boolean HasHighPriority()
			{
				if (Item.Name == "helpButton")
				{
					return true;
				}
				return false;
			}

			public override string ToString()
			{
				return Text + ", " + Item.GetType().Name + Properties.Resources.ColonWithSpaceStringForDisplay + Item.Name;
			}
		}
	}
}
