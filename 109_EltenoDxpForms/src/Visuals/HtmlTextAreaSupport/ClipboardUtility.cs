namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	using Elteno.Dxp.Application;
	using Elteno.Dxp.Application.ActionLinks;
	using Elteno.Dxp.Application.HtmlTextAreaControls;
	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Handles the copying and pasting of data commands specific to the html text area.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ClipboardUtility
	{
		private const string StartSelectionToken = "StartSelection";
		private const string EndSelectionToken = "EndSelection";

		/// <summary>
		/// Fixes control references placed in the clipboard from the copied html text area. If a reference to 
		/// a control placed on the html text area is found, it will be duplicated.
		/// </summary>
		/// <param name="textArea">The html text area containing the copied content</param>
		public static void FixControlReferences(HtmlTextArea textArea)
		{			
			// Check if the clipboard contains any html
			if (!Clipboard.ContainsData(DataFormats.Html))
				return;

			// Retrieve the html fragment and parse it
			string htmlFragment = (string)Clipboard.GetData(DataFormats.Html);
			// The HTML clipboard header offsets are byte offsets into the UTF-8 form of the text.
			// Slicing therefore works on bytes, not on string characters.
			Encoding encoding = Encoding.UTF8;
			int headerValue;
			int eSelect = -1;

			// Only fix the content if it has a start and an end selection,
			// so we only fix the data that the user wants to get pasted.
			if (TryGetHeaderValue(htmlFragment, StartSelectionToken, out headerValue)
				&& TryGetHeaderValue(htmlFragment, EndSelectionToken, out eSelect))
			{
				byte[] htmlFragmentBytes = encoding.GetBytes(htmlFragment);
				// Takes the bytes from StartSelection up to EndSelection. For example,
				// StartSelection:100 and EndSelection:250 give a 150-byte slice.
				string htmlFragmentString = encoding.GetString(htmlFragmentBytes, headerValue, (eSelect - headerValue));

				// Go through all control documents to check any control document links in
				// the copied html.
				bool changed = false;
				// Every control in every HTML text area of the document is checked, not just those
				// in textArea. Duplicates are always added to textArea.
				foreach (HtmlTextAreaControl controlDocument in GetAllTextAreaControls(textArea))
				{
					var id = controlDocument.FormattedId;
					// Only the first occurrence of each control's id is replaced.
					var index = htmlFragmentString.IndexOf(id, StringComparison.OrdinalIgnoreCase);

					// Check if the copied content html contains the control document link.
					if (index >= 0)
					{
						HtmlTextAreaControl duplicate = controlDocument.Duplicate();

						// Also make duplicates of any action links associated with the control
						textArea.Controls.Add(duplicate);

						var action = duplicate as ActionControl;
						if (action != null)
						{
							ActionLink actionLink = action.ActionLinkReference;
							if (actionLink != null)
							{
								ActionLink actionLinkCopy = actionLink.Duplicate();
								textArea.ActionLinks.Add(actionLinkCopy);
								// The duplicate control gets its own copy of the action link, so
								// the pasted control does not share its link with the original.
								action.ActionLinkReference = actionLinkCopy;
							}
						}

						// Now fix links to the control documents in the pasted content.
						htmlFragmentString = htmlFragmentString.Remove(index, controlDocument.FormattedId.Length);
						htmlFragmentString = htmlFragmentString.Insert(index, duplicate.FormattedId);
						changed = true;
					}
				}

				// If there were any changes made, update the clipboard data.
				if (changed)
				{
					// The new ids are written back over the original bytes from the start offset.
					// If the new text has a different byte length than the old, it overruns or
					// leaves bytes in place, and the header offsets are not rewritten.
					encoding.GetBytes(htmlFragmentString).CopyTo(htmlFragmentBytes, headerValue);
					Clipboard.SetData(DataFormats.Html, encoding.GetString(htmlFragmentBytes));
				}
			}
		}

		/// <summary>
		/// Yields all control documents in all pages
		/// </summary>
		/// <param name="current">The editing session to extract control documents from</param>
		/// <returns>An enumerator over all control docmuments</returns>
		private static IEnumerable<HtmlTextAreaControl> GetAllTextAreaControls(HtmlTextArea current)
		{
			Document document = current.Context.GetAncestor<Document>();

			foreach (Page page in document.Pages)
			{
				foreach (Visual visual in page.Visuals)
				{
					// Only HTML text area visuals hold text area controls.
					if (visual.TypeId != VisualTypeIdentifiers.HtmlTextArea)
						continue;
					HtmlTextArea textArea = visual.As<HtmlTextArea>();

					foreach (HtmlTextAreaControl controlDocument in textArea.Controls)
					{
						yield return controlDocument;
					}
				}
			}
		}

		/// <summary>
		/// Retrieves a value from the given html clipboard data.
		/// </summary>
		/// <param name="str">The html clipboard content</param>
		/// <param name="key">The key for the value to retrieve</param>
		/// <param name="result">An int placeholder</param>
		/// <returns>True if the value was found; otherwise, false.</returns>
		private static bool TryGetHeaderValue(string str, string key, out int result)
		{
			// Using "using" statement to dispose the string reader.
			using (var reader = new StringReader(str))
			{
				string line;
				do
				{
					line = reader.ReadLine();
					if (line == null)
					{
						// Reaching the end of the text without finding the key leaves line null,
						// which falls through to return false.
						break; // BREAK OUT OF WHILE-LOOP!
					}
				} while (!line.StartsWith(key, StringComparison.OrdinalIgnoreCase));

				if (line != null)
				{
					// Header lines take the form "Key:value", so exactly one colon is expected. A
					// line with extra colons fails.
					string[] parts = line.Split(':');
					if (parts.Length == 2)
					{
						return int.TryParse(parts[1], out result);
					}
				}
			}

			result = -1;
			return false;
		}
	}
}
