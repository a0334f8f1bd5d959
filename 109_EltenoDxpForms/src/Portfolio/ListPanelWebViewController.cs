/*
 * Turns page-bus messages from a web-view list panel into portfolio actions. These include context
 * menus for lists, for elements and for the widget menu, clipboard cut, copy and paste, file
 * import and export, deletion, new lists built from marking or from list logic, and a search built
 * from marked items. HandleTopicPublished reads list ids through the view, checks the keys it
 * needs and hands off to one of the menu or action methods. The three menu builders share one
 * ContextMenuStrip, clearing and refilling it each time, and their click handlers call the same
 * private methods the messages use. Changes go through PortfolioController with this controller
 * and the service, and most are wrapped so that failures are sent to the service's error reporter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Elteno.Dxp.Application.Portfolio;
using Elteno.Dxp.Application.Portfolio.Functions;
using Elteno.Dxp.Application.Portfolio.Model;
using Elteno.Dxp.Application.Portfolio.Prompting;
using Elteno.Dxp.Application.Portfolio.Serialization;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Portfolio.Controls;
using Elteno.Dxp.Forms.Portfolio.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms.Application;

namespace Elteno.Dxp.Forms.Portfolio
{
	internal sealed class ListPanelWebViewController : WebViewController
	{
		/// <summary>
		/// Classifies clipboard or drop contents: Lists when the lists clipboard format is present,
		/// Elements for the elements format or plain Unicode text, and None otherwise.
		/// </summary>
		internal enum PortfolioDataType
		{
			None,
			Lists,
			Elements
		}

		private readonly PortfolioController controller;
		private readonly PortfolioService portfolioService;
		private readonly ListPanelWebView view;
		/// <summary>
		/// One strip is shared by the element, list and widget menus; each builder creates it on
		/// first use and clears its items before adding new ones.
		/// </summary>
		private ContextMenuStrip contextMenu;

		/// <summary>
		/// Created lazily as an OpenFileDialog and then reused, so the last chosen file name
		/// carries over to the next import through PrepareFilePath.
		/// </summary>
		private FileDialog openFileDialog;

		/// <summary>
		/// Shared by both export actions and created on first use, so the last exported path seeds
		/// the next dialog's folder.
		/// </summary>
		private SaveFileDialog saveFileDialog;

		public ListPanelWebViewController(ListPanelWebView view)
			: base(view)
		{
			this.view = view;
			// The service comes from the view model's context, and the portfolio controller is
			// fetched from it once, so every operation uses the controller in place at
			// construction.
			PortfolioService service = view.Model.Context.GetService<PortfolioService>();
			portfolioService = service;
			controller = service.GetPortfolioController();
		}

		private IErrorReporter ErrorReporter
		{
			get
			{
				// This reporter receives the failures from every wrapped operation and the direct
				// too-many-marked error from the search builder.
				return portfolioService.ErrorReporter;
			}
		}

		internal void AddMarkedItemsToList(PortfolioList list)
		{
			// Only a root target triggers the confirmation prompt, and Cancel returns before
			// anything changes; other lists skip the prompt.
			if (list.NodeType == PortfolioNodeType.Root && portfolioService.PromptUserConfirmationForAddingElementsToRoot() == PromptResult.Cancel)
			{
				return;
			}
			// Exceptions from the merge are caught and reported with the add-marked title and
			// message, not passed on to the caller.
			ErrorHandlingHelper.PerformWithErrorHandling(delegate
			{
				DoAddMarkedToList(list);
			}, ErrorReporter, Resources.AddMarkedToListFailedTitle, Resources.AddMarkedToListFailedMessage);
		}

		internal void RemoveMarkedItemsFromList(PortfolioList list)
		{
			// Unlike adding, removing marked items asks for no confirmation, even when the list is
			// the root.
			ErrorHandlingHelper.PerformWithErrorHandling(delegate
			{
				DoRemoveMarkedFromList(list);
			}, ErrorReporter, Resources.RemoveItemsFailedTitle, Resources.RemoveMarkedFromListFailedMessage);
		}

		internal void UpdateSearchFromMarked()
		{
			// The search text can be null when there are more than 2000 unique marked items, or
			// empty when nothing is marked.
			string searchTextFromMarkedItems = GetSearchTextFromMarkedItems();
			view.UpdateSearch(searchTextFromMarkedItems);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			// Managed objects are released only on the disposing path, and their fields are nulled
			// so the lazy creation checks would build them again.
			if (!disposing)
			{
				return;
			}

			if (contextMenu != null)
			{
				contextMenu.Dispose();
				contextMenu = null;
			}
			if (openFileDialog != null)
			{
				openFileDialog.Dispose();
				openFileDialog = null;
			}
		}

		protected override bool HandleTopicPublished(PageBusTopic topic, Json.JsonBundle message)
		{
			// Returns true when a subject here handled the message and false when a required key
			// is missing or the ids can't be turned into lists; unknown subjects go to the base
			// controller.
			string subject = topic.Subject;

			switch (subject)
			{
				case "elteno.application.lists.new_list_from_marked":
					if (!message.ContainsKey("listIds"))
					{
						return false;
					}
					// Attempt to read the list of ids provided with the message
					// and convert them to actual Portfolio Lists.
					List<PortfolioList> markedLists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out markedLists))
					{
						return false;
					}
					CreateNewListFromMarking(markedLists);
					return true;

				case "elteno.application.lists.show_list_dropdown":
					if (!message.ContainsKey("listIds") || !message.ContainsKey("hasPassiveSelection"))
					{
						return false;
					}
					// Attempt to read the list of ids provided with the message
					// and convert them to actual Portfolio Lists.
					List<PortfolioList> lists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out lists))
					{
						return false;
					}
					bool hasPassiveSelection = message.GetBool("hasPassiveSelection", false);
					ShowListDropdown(lists, hasPassiveSelection);
					return true;

				case "elteno.application.lists.show_elem_dropdown":
					if (!message.ContainsKey("clickedElement"))
					{
						return false;
					}
					// Attempt to read the clicked element and get the list id and index in the list
					Json.JsonBundle clickedElement = message.GetBundle("clickedElement");
					// A missing index reads as 0, so the first element of the list is used.
					int index = clickedElement.GetInt("index", 0);
					Guid listId;
					PortfolioList elementList;
					// The list is found through the view's lookup table by its id; an unknown id
					// rejects the message.
					if (!clickedElement.TryGetGuid("listId", out listId) || !view.PortfolioLookupTable.TryGetValue(listId, out elementList))
					{
						return false;
					}
					// Find the element
					PortfolioElement element = elementList.Elements[index];
					ShowElemDropdown(elementList, element, index);
					return true;

				case "elteno.application.lists.show_menu_dropdown":
					// All six keys must be present before any value is read; one missing key
					// rejects the whole message.
					var requiredMenuParams = new[] { "listIds", "hasPassiveSelection", "autoSelect", "sublists", "searchVisible", "location" };
					if (!message.ContainsKeys(requiredMenuParams))
					{
						return false;
					}
					// Extract parameters of the menu message:
					// * hasPassiveSelection - whether the lists were selected in the active list panel or a document data table panel
					// * autoSelect - whether the active list should automatically mark related elements in the panel when selecting an element
					// * sublists - whether the sublists of the active list should be shown in the widget list panel
					// * searchVisible - whether the search box is shown in the widget menu
					// * location - where to position the menu relative to the widget
					hasPassiveSelection = message.GetBool("hasPassiveSelection", false);
					var autoSelect = message.GetBool("autoSelect", false);
					var sublists = message.GetBool("sublists", false);
					var searchVisible = message.GetBool("searchVisible", false);
					// The location is in the coordinates of the web-view host; ShowMenuDropdown
					// converts it to screen coordinates.
					var location = message.GetBundle("location").ToPoint();

					// Attempt to read the list of ids provided with the message
					// and convert them to actual Portfolio Lists.
					view.TryConvertMessageToPortfolioLists(message, "listIds", out lists);
					ShowMenuDropdown(lists, hasPassiveSelection, autoSelect, sublists, searchVisible, location);
					return true;
					
				case "elteno.application.lists.new_list_from_logic":
					if (!message.ContainsKey("listIds"))
					{
						return false;
					}
					// Attempt to read the list of ids provided with the message
					// and convert them to actual Portfolio Lists.
					List<PortfolioList> selectedLists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out selectedLists))
					{
						return false;
					}
					CreateNewListUsingListLogic(selectedLists);
					return true;

				// No key check is made here; a message without usable ids fails the conversion and
				// is rejected.
				case "elteno.application.lists.create_tag_collection":
					List<PortfolioList> selectedForRoleLists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out selectedForRoleLists))
					{
						return false;
					}
					DoCreatePortfolioRoleColumn(selectedForRoleLists);
					return true;

				case "elteno.application.lists.delete_lists":
					List<PortfolioList> deletedLists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out deletedLists))
					{
						return false;
					}
					DeleteSelectedLists(DeleteReason.Delete, deletedLists);
					return true;

				case "elteno.application.lists.delete_elements":
					// The message body is not read; the elements deleted are whatever the view
					// reports as its active selection.
					DeleteSelectedElements(view.GetActiveSelection(), DeleteReason.Delete);
					return true;

				case "elteno.application.lists.add_marked_to_list":
					if (!message.ContainsKey("listIds"))
					{
						return false;
					}
					// Attempt to read the lists provided with the message
					// and convert them to actual Portfolio Lists.
					List<PortfolioList> markedToLists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out markedToLists))
					{
						return false;
					}
					// Several selected lists are reduced to their deepest shared ancestor, so the
					// marked items go into one list only; for example A/B and A/C give A.
					PortfolioList commonAncestorListForAddMarked = FindCommonAncestor(markedToLists);
					AddMarkedItemsToList(commonAncestorListForAddMarked);
					return true;

				case "elteno.application.lists.remove_marked_from_list":
					if (!message.ContainsKey("listIds"))
					{
						return false;
					}
					// Attempt to read the lists provided with the message
					// and convert them to actual Portfolio Lists.
					List<PortfolioList> removeMarkedFromLists;
					if (!view.TryConvertMessageToPortfolioLists(message, "listIds", out removeMarkedFromLists))
					{
						return false;
					}
					// The same reduction applies when removing: items are taken out of the shared
					// ancestor, not out of each selected list.
					PortfolioList commonAncestorForRemove = FindCommonAncestor(removeMarkedFromLists);
					RemoveMarkedItemsFromList(commonAncestorForRemove);
					return true;

				default:
					return base.HandleTopicPublished(topic, message);
			}
		}

		private static void CopySelectedElementsToClipboard(IEnumerable<PortfolioElement> selectedElements)
		{
			var dataObject = CreateDataObject(selectedElements);
			// The clipboard is cleared first so that no older formats stay next to the new data.
			Clipboard.Clear();
			ClipboardHelper.TrySetDataObject(dataObject, true);
		}

		private static void CopySelectedListsToClipboard(IEnumerable<PortfolioList> listsToCopy)
		{
			var dataObject = CreateDataObject(listsToCopy);
			Clipboard.Clear();
			ClipboardHelper.TrySetDataObject(dataObject, true);
		}

		private static IDataObject CreateDataObject(IEnumerable<PortfolioList> listsToInclude)
		{
			var returnValue = new DataObject();
			// The lists are added to a new wrapping root as they are, unlike elements, which are
			// cloned before wrapping.
			var listsXmlPayload = GetPortfolioXmlPayload(GetWrappingPortfolio(listsToInclude));
			returnValue.SetData(PortfolioSerializer.PortfolioListsClipboardType, listsXmlPayload);
			return returnValue;
		}

		private static IDataObject CreateDataObject(IEnumerable<PortfolioElement> elements)
		{
			var returnValue = new DataObject();
			var wrappingPortfolio = GetWrappingPortfolio(elements);
			var xmlPayload = GetPortfolioXmlPayload(wrappingPortfolio);
			// The text payload comes from the same wrapping root as the XML, so both formats
			// describe the same cloned elements.
			var textPayload = GetElementsListPayload(wrappingPortfolio);

			returnValue.SetData(PortfolioSerializer.PortfolioElementsClipboardType, xmlPayload);
			// Unicode and ANSI text are both set so that other applications can paste the
			// elements; GetPortfolioDataType treats Unicode text as elements, so such text can
			// also be pasted back in.
			returnValue.SetData(DataFormats.UnicodeText, true, textPayload);
			returnValue.SetData(DataFormats.Text, true, textPayload);
			return returnValue;
		}

		private static ListLogic CreateListLogicModel(IEnumerable<PortfolioList> selectedLists)
		{
			// The model starts as an Or operation with the default name; the list-logic prompt may
			// change the operation, the name and the other settings before they are used.
			return new ListLogic(ListLogicOperation.Or)
			{
				SelectedLists = selectedLists,
				ListName = Resources.DefaultNewListLogicListName
			};
		}

		private static IDataObject GetClipboardDataObject()
		{
			IDataObject dataObject;
			if (ClipboardHelper.TryGetDataObject(out dataObject))
			{
				return dataObject;
			}
			// A failed read gives null; GetPortfolioDataType turns null into None, which keeps the
			// paste items disabled.
			return null;
		}

		private static PortfolioRoot GetDataFromDropArguments(IDataObject data, out PortfolioDataType dropType)
		{
			// Formats are tried in a fixed priority: lists XML, then elements XML, then Unicode
			// text, and the first one present decides both the type and the parser.
			dropType = PortfolioDataType.None;
			PortfolioRoot dropData = null;

			try
			{
				var isXml = true;
				string dataFormat = PortfolioSerializer.PortfolioListsClipboardType;
				if (data.GetDataPresent(dataFormat))
				{
					dropType = PortfolioDataType.Lists;                    
				}
				else
				{
					dataFormat = PortfolioSerializer.PortfolioElementsClipboardType;
					if (data.GetDataPresent(dataFormat))
					{
						dropType = PortfolioDataType.Elements;
					}
					else
					{
						dataFormat = DataFormats.UnicodeText;
						if (data.GetDataPresent(dataFormat))
						{
							dropType = PortfolioDataType.Elements;
							isXml = false;
						}
					}
				}
                // If it is one of the above types, it might be droppable
				if (dropType != PortfolioDataType.None)
				{
					// The data is cast to string, so each accepted format must hold text.
					IFileWrapper fileWrapper = new StringDataFileWrapper((string)data.GetData(dataFormat), "Dropped data");
					if (isXml)
					{
						dropData = PortfolioSerializer.GetPortfolioFromXml(fileWrapper);
					}
					else
					{
						dropData = PortfolioSerializer.GetPortfolioFromText(fileWrapper);
					}
				}
			}
			catch (CorruptListsFileException)
			{
				throw ExceptionHelper.InvalidOperation("No droppable data found");
			}
			// This also covers the None case, where no format matched and nothing was parsed.
			if (dropData == null)
			{
				throw ExceptionHelper.InvalidOperation("No droppable data found");
			}
			return dropData;
		}

		private static IEnumerable<PortfolioElement> GetElementsFromClipboardArguments(IDataObject data)
		{
			IEnumerable<PortfolioElement> dropData = null;

			try
			{
				// The lists format is not considered here: only elements XML, or failing that
				// Unicode text, can give elements.
				var isXml = false;
				var isValidData = false;
				string dataFormat = PortfolioSerializer.PortfolioElementsClipboardType;
				if (data.GetDataPresent(dataFormat))
				{
					isXml = true;
					isValidData = true;
				}
				else
				{
					dataFormat = DataFormats.UnicodeText;
					if (data.GetDataPresent(dataFormat))
					{
						isValidData = true;
					}
				}
				if (isValidData)
				{
					IFileWrapper fileWrapper = new StringDataFileWrapper((string)data.GetData(dataFormat), "Data");
					PortfolioList parsedList;
					if (isXml)
					{
						parsedList = PortfolioSerializer.GetPortfolioFromXml(fileWrapper);
					}
					else
					{
						parsedList = PortfolioSerializer.GetPortfolioFromText(fileWrapper);
					}
					// Only the elements of the parsed root are kept; any lists parsed along with
					// them are dropped.
					dropData = parsedList.Elements;
				}
			}
			catch (ListsException e)
			{
				throw new InvalidOperationException("No suitable data found to drop or paste", e);
			}
			if (dropData == null)
			{
				throw new InvalidOperationException("No suitable data found to drop or paste");
			}
			return dropData;
		}

		private static string GetElementsListPayload(IPortfolioNode portfolio)
		{
			var file = new StringDataFileWrapper("Element List");
			// Writes the elements as plain text through the serializer's list export into an
			// in-memory wrapper.
			PortfolioSerializer.ExportList(portfolio, file);
			return file.GetDataAsString();
		}

		/// <summary>
		/// Uses the same priority as GetDataFromDropArguments but only checks which formats are
		/// present, so a menu can enable Paste for data that later fails to parse; the paste action
		/// then reports that failure.
		/// </summary>
		private static PortfolioDataType GetPortfolioDataType(IDataObject data)
		{
			var returnValue = PortfolioDataType.None;
			if (data == null)
			{
				return returnValue;
			}
			if (data.GetDataPresent(PortfolioSerializer.PortfolioListsClipboardType))
			{
				returnValue = PortfolioDataType.Lists;
			}
			else if (data.GetDataPresent(PortfolioSerializer.PortfolioElementsClipboardType))
			{
				returnValue = PortfolioDataType.Elements;
			}
			else if (data.GetDataPresent(DataFormats.UnicodeText))
			{
				returnValue = PortfolioDataType.Elements;
			}
			return returnValue;
		}

		private static string GetPortfolioXmlPayload(PortfolioRoot portfolio)
		{
			var xmlSerializer = new PortfolioSerializer();
			var stream = new StringDataFileWrapper("Xml Payload");
			// The root is saved into an in-memory wrapper and read back as a string for the
			// clipboard.
			xmlSerializer.Save(portfolio, stream);
			return stream.GetDataAsString();
		}

		private static PortfolioRoot GetWrappingPortfolio(IEnumerable<PortfolioList> lists)
		{
			var returnValue = new PortfolioRoot();
			returnValue.Lists.AddRange(lists);
			return returnValue;
		}

		private static PortfolioRoot GetWrappingPortfolio(IEnumerable<PortfolioElement> elements)
		{
			var returnValue = new PortfolioRoot();
			foreach (var element in elements)
			{
				// Each element is cloned, so the wrapper owns copies and serializing it does not
				// touch the elements still shown in the panel.
				returnValue.Elements.Add((PortfolioElement) element.Clone());
			}
			return returnValue;
		}

		private static bool HasElements(List<PortfolioList> selectedLists)
		{
			// Returns true at the first list whose own Elements collection is not empty; an empty
			// selection gives false.
			foreach (var selectedList in selectedLists)
			{
				if (selectedList.Elements.Count > 0)
				{
					return true;
				}
			}
			return false;
		}

		private void AddMarkedOptionsToContextMenu(List<PortfolioList> selectedLists, bool hasWriteAccess)
		{
			var isSingleSelection = selectedLists.Count == 1;
			ColumnAndMarking columndAndMarking = portfolioService.GetColumnAndMarking();
			var hasColumnAndMarking = false;
			// Marking options count as available only when the service returns a
			// column-and-marking and its marked provider reports that it may have elements.
			if (columndAndMarking != null)
			{
				hasColumnAndMarking = portfolioService.GetMarkedElementProvider(columndAndMarking).MayHaveElements;
			}
		    AddToolStripItem(
				Resources.createNewListFromMarkToolStripMenuItem_Text,
				delegate
				{
					CreateNewListFromMarking(selectedLists);
				},
                hasWriteAccess && hasColumnAndMarking);
			AddToolStripItem(
				Resources.createListUsingListLogicToolStripMenuItem_Text,
				delegate
				{
					CreateNewListUsingListLogic(selectedLists);
				},
                hasWriteAccess);
		    // Adding and removing marked items need exactly one selected list, which First then
		    // names as the target.
		    AddToolStripItem(
				Resources.addMarkedToListToolStripMenuItem_Text,
				delegate
				{
					AddMarkedItemsToList(selectedLists.First());
				},
                isSingleSelection && hasWriteAccess && hasColumnAndMarking);
		    AddToolStripItem(
				Resources.removeMarkedFromListToolStripMenuItem_Text,
				delegate
				{
					RemoveMarkedItemsFromList(selectedLists.First());
				},
                isSingleSelection && hasWriteAccess && hasColumnAndMarking);
			// Searching from marked items only reads data, so it needs no write access.
			AddToolStripItem(
				Resources.searchMarkedFromListsToolStripMenuItem_Text,
				delegate
				{
					UpdateSearchFromMarked();
				},
				hasColumnAndMarking);
		}

		/// <summary>
		/// Appends to the shared strip, so the caller must have created contextMenu first; the item
		/// is enabled unless told otherwise.
		/// </summary>
		private void AddToolStripItem(string text, EventHandler action, bool enabled = true)
		{
			var item = new ToolStripMenuItem
			{
				Text = text,
				Enabled = enabled
			};
			item.Click += action;
			contextMenu.Items.Add(item);
		}

		private void CreateExportMenu(List<PortfolioList> selectedLists, bool hasPassiveSelection)
		{
			// The list export works on the filtered selection, while the item export below uses
			// the unfiltered selection.
			var filteredLists = ListPanelWebView.FilterSublists(selectedLists);
			var exportSelectedListsMenuItem = new ToolStripMenuItem
			{
				Text = Resources.exportSelectedListsMenuItem_Text
			};
			exportSelectedListsMenuItem.Click += delegate
			{
				ExportSelectedLists(filteredLists);
			};

			var exportSelectedItemsMenuItem = new ToolStripMenuItem
			{
				Text = Resources.exportSelectedItemsMenuItem_Text,
				Enabled = HasElements(selectedLists)
			};
			exportSelectedItemsMenuItem.Click += delegate
			{
				// The elements are chosen when the item is clicked: a passive selection converts
				// the selected lists to their elements, and otherwise the view's active selection
				// is used.
				var elements = hasPassiveSelection ? ListPanelWebView.ConvertListsToElements(selectedLists) : view.GetActiveSelection();
				ExportSelectedItems(elements);
			};

			CreateMenu(
				Resources.exportToolStripMenuItem_Text,
				new ToolStripItem[]
				{
					exportSelectedListsMenuItem,
					exportSelectedItemsMenuItem
				});
		}

		private void CreateImportMenu(List<PortfolioList> selectedLists, bool hasWriteAccess)
		{
			var importStructureMenuItem = new ToolStripMenuItem
			{
				Text = Resources.importPortfolioStructureFromFileToolStripMenuItem_Text
			};
			importStructureMenuItem.Click +=
				delegate
				{
					if (openFileDialog == null)
					{
						openFileDialog = new OpenFileDialog();
					}
					// The import target is the last selected list, or the portfolio root when
					// nothing is selected.
					ImportPortfolioItemsOrStructureFromFile(Resources.OpenPortfolioFileStructureFilter, Resources.DialogTitleImportPortfolioStructureFromFile, selectedLists.Count > 0 ? selectedLists.Last() : controller.Portfolio);
				};
			importStructureMenuItem.Enabled = hasWriteAccess;
			var importItemsMenuItem = new ToolStripMenuItem
			{
				Text = Resources.importListItemsFromFileToolStripMenuItem_Text
			};
			importItemsMenuItem.Click +=
				delegate
				{
					if (openFileDialog == null)
					{
						openFileDialog = new OpenFileDialog();
					}
					ImportPortfolioItemsOrStructureFromFile(Resources.OpenPortfolioFileItemsFilter, Resources.DialogTitleImportListItemsFromFile, selectedLists.Count > 0 ? selectedLists.Last() : controller.Portfolio);
				};
			importItemsMenuItem.Enabled = hasWriteAccess;

			CreateMenu(
				Resources.importToolStripMenuItem_Text,
				new ToolStripItem[]
				{
					importStructureMenuItem,
					importItemsMenuItem
				});
		}

		/// <summary>
		/// Wraps the given items in a submenu with the given text and appends it to the shared
		/// strip.
		/// </summary>
		private void CreateMenu(string text, ToolStripItem[] items)
		{
			var importMenu = new ToolStripMenuItem
			{
				Text = text
			};
			importMenu.DropDownItems.AddRange(items);
			contextMenu.Items.Add(importMenu);
		}

		private void CreateNewListFromMarking(List<PortfolioList> markedLists)
		{
			// With no lists selected the new list goes under the root; otherwise it goes under the
			// selection's deepest common ancestor.
			PortfolioList commonAncestorList = controller.Portfolio;
			if (markedLists.Count != 0)
			{
				commonAncestorList = FindCommonAncestor(markedLists);
			}
			ListFromMarked listFromMarked;
			// Cancelling the list-from-marked prompt ends the action with no change.
			if (!GetValueListFromMarked(out listFromMarked))
			{
				return;
			}
			controller.CreateListFromMarked(portfolioService, this, listFromMarked, commonAncestorList);
		}

		private void CreateNewListUsingListLogic(IEnumerable<PortfolioList> selectedLists)
		{
			var listLogic = CreateListLogicModel(selectedLists);
			if (portfolioService.PromptForListUsingListLogic(listLogic) != PromptResult.Ok)
			{
				return;
			}
			// The new list always goes under the root, whatever lists were selected; the selection
			// only supplies the lists the logic combines.
			var parentList = controller.Portfolio;
			controller.AddListUsingListLogic(this, portfolioService, listLogic.Operation, listLogic.SelectedLists, listLogic.OnlyList, parentList, listLogic.ListName);
		}

		/// <summary>
		/// The copy runs first, so a cut never deletes before the clipboard holds the data. A
		/// failed copy is reported, and a cut then leaves the elements in place.
		/// </summary>
		private void CutCopySelectedElements(ICollection<PortfolioElement> selectedElements, bool cut)
		{
			var copied = false;
			ErrorHandlingHelper.PerformWithErrorHandling(delegate
			{
				CopySelectedElementsToClipboard(selectedElements);
				copied = true;
			}, ErrorReporter, cut ? Resources.CutFailedTitle : Resources.CopyFailedTitle, cut ? Resources.CutFailedMessage : Resources.CopyFailedMessage);
			if (cut && copied)
			{
				DeleteSelectedElements(selectedElements, DeleteReason.Cut);
			}
		}

		private void CutCopySelectedLists(ICollection<PortfolioList> selectedLists, bool cut)
		{
			// Sublists are filtered first, and the copied lists are the ones deleted on a cut, so
			// the clipboard and the deletion cover the same set.
			var filteredLists = ListPanelWebView.FilterSublists(selectedLists);
			var copied = false;
			ErrorHandlingHelper.PerformWithErrorHandling(delegate
			{
				CopySelectedListsToClipboard(filteredLists);
				copied = true;
			}, ErrorReporter, Resources.CopyFailedTitle, Resources.CopyFailedMessage);
			// As with elements, a cut deletes only after the copy has finished without an error.
			if (cut && copied)
			{
				DeleteSelectedLists(DeleteReason.Cut, filteredLists);
			}
		}

		private void DeleteElements(IEnumerable<PortfolioElement> elements, DeleteReason deleteReason)
		{
			// Only an explicit delete asks for confirmation; a cut removes the elements without a
			// prompt.
			if (deleteReason == DeleteReason.Delete && portfolioService.PromptUserConfirmationForDeleteElements(PortfolioNodeType.Element) == PromptResult.Cancel)
			{
				return;
			}

			ErrorHandlingHelper.PerformWithErrorHandling(delegate
			{
				controller.RemoveElements(this, portfolioService, elements, deleteReason);
			}, ErrorReporter, Resources.DeleteFailedTitle, Resources.DeleteFailedMessage);
		}

		private void DeleteSelectedElements(ICollection<PortfolioElement> selectedElements, DeleteReason deleteReason)
		{
			// An empty selection returns before the confirmation prompt, so no dialog appears for
			// nothing.
			if (selectedElements.Count == 0)
			{
				return;
			}
			DeleteElements(selectedElements, deleteReason);
		}

		private void DeleteSelectedLists(DeleteReason deleteReason, ICollection<PortfolioList> selectedLists)
		{
			if(selectedLists.Count == 0)
			{
				return;
			}

			// A selection that includes the root list deletes nothing at all, with no message; the
			// list menu also disables Cut and Delete in that case.
			if(selectedLists.Contains(controller.Portfolio))
			{
				return;
			}

			if(deleteReason == DeleteReason.Delete && portfolioService.PromptUserConfirmationForDeleteElements(PortfolioNodeType.List) == PromptResult.Cancel)
			{
				return;
			}
			ErrorHandlingHelper.PerformWithErrorHandling(delegate
				{
					// The final flag is true for a delete and false for a cut, so the controller
					// can tell the two apart.
					controller.DeleteLists(this, portfolioService, selectedLists, deleteReason == DeleteReason.Delete);
				}, ErrorReporter, Resources.DeleteFailedTitle, Resources.DeleteFailedMessage);
		}

		private void DoAddMarkedToList(PortfolioList list)
		{
			ColumnAndMarking columnAndMarking = portfolioService.GetColumnAndMarking();
			IPortfolioElementProvider markedProvider = portfolioService.GetMarkedElementProvider(columnAndMarking);
			// The marked elements are gathered into a temporary list with an empty name, which is
			// then merged into the target.
			PortfolioList markedList = CreateListFromMarked.Execute(string.Empty, markedProvider);
			controller.MergePortfolioListIntoList(this, portfolioService, markedList, list);
		}

		private void DoCreatePortfolioRoleColumn(List<PortfolioList> selectLists)
		{
			// If the role-column checks fail, nothing happens and no message is shown.
			if(CanRunPortfolioRole(selectLists))
				portfolioService.CreatePortfolioRoleColumn(selectLists);
		}

		private void DoRemoveMarkedFromList(PortfolioList list)
		{
			ColumnAndMarking columnAndMarking = portfolioService.GetColumnAndMarking();
			IPortfolioElementProvider markedProvider = portfolioService.GetMarkedElementProvider(columnAndMarking);
			controller.RemovePortfolioElementsFromList(this, portfolioService, markedProvider.Elements, list);
		}

		private void EditObjectProperties(PortfolioNode item)
		{
			// The prompt edits a clone, so Cancel leaves the node untouched; on OK the controller
			// copies the clone's properties onto the original.
			PortfolioNode node = item.Clone();
			if (portfolioService.PromptForItemProperties(node, item) == PromptResult.Ok)
			{
				controller.ApplyNodeProperties(this, portfolioService, item, node);
			}
		}

		private void ExportSelectedItems(List<PortfolioElement> elements)
		{
			if (saveFileDialog == null)
			{
				saveFileDialog = new SaveFileDialog();
			}
			
			var dialog = saveFileDialog;
			dialog.Title = Resources.DialogTitleExportSelectedItemsToFile;
			// Moves the previous file name into the starting folder and clears the name, so the
			// dialog opens in the last used directory with a blank name.
			PrepareFilePath(dialog);
			dialog.Filter = Resources.ExportItemsDialogFileFilter;
			// Cancelling the dialog does nothing; export failures are reported, not thrown.
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				var wrapper = new FileWrapper(dialog.FileName);
				ErrorHandlingHelper.PerformWithErrorHandling(
					delegate
					{
						controller.ExportElements(elements, wrapper);
					}, ErrorReporter, Resources.ExportFailedTitle, Resources.ExportFailedMessage);
			}
		}

		private void ExportSelectedLists(IList<PortfolioList> selectedLists)
		{
			if (saveFileDialog == null)
			{
				saveFileDialog = new SaveFileDialog();
			}

			var dialog = saveFileDialog;
			dialog.Title = Resources.DialogTitleExportPortfolioStructureToFile;
			PrepareFilePath(dialog);
			dialog.Filter = Resources.ExportListDialogFileFilter;
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				var wrapper = new FileWrapper(dialog.FileName);
				ErrorHandlingHelper.PerformWithErrorHandling(
					delegate
					{
						controller.ExportLists(selectedLists, wrapper);
					}, ErrorReporter, Resources.ExportFailedTitle, Resources.ExportFailedMessage);
			}
		}

		/// <summary>
		/// Builds a root-to-list path for each list and walks them depth by depth up to the
		/// shortest length. The deepest node that all paths share is kept, stopping at the first
		/// depth where they differ. For [R,A,B] and [R,A,C], depth 0 gives R, depth 1 gives A, and
		/// depth 2 differs, so the result is A. A single list gives itself, a list with its own
		/// child gives the parent, and an empty input leaves shortest at -1 and returns the root.
		/// </summary>
		private PortfolioList FindCommonAncestor(List<PortfolioList> portfolioLists)
		{
			var paths = new List<List<PortfolioList>>();
			var shortest = -1;

			foreach (var list in portfolioLists)
			{
				var path = PathFromRoot(list);
				paths.Add(path);
				if (shortest == -1 || path.Count < shortest)
				{
					shortest = path.Count;
				}
			}

			PortfolioList returnValue = controller.Portfolio;
			for (var i = 0; i < shortest; i++)
			{
				PortfolioList checkedList = null;
				foreach (var path in paths)
				{
					if (checkedList == null)
					{
						checkedList = path[i];
					}
					else if (checkedList != path[i])
					{
						// divergence point!
						return returnValue;
					}
				}
				returnValue = checkedList;
			}

			return returnValue;
		}

		private string GetExistingParentDir(string dir)
		{
			// Strips the last backslash segment and climbs until a folder exists. For example
			// D:\a\b becomes D:\a; if that folder is missing, the next step gives D:, which is
			// made D:\ and returned if it exists. A missing drive root gives an empty string, and
			// a path of three characters or less, or one with no backslash, falls back to C:\ when
			// that exists.
			if ((dir.Length > 3) && (dir.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) != -1))
			{
				var val = dir.Substring(0, dir.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase));

				//Check criteria for root folders like "C:"
				if ((val.Length == 2) && (val.LastIndexOf(":", StringComparison.OrdinalIgnoreCase) == 1))
				{
					val += "\\";
				}

				if (!Directory.Exists(val))
				{
					if ((val.Length == 3) && (val.LastIndexOf(":", StringComparison.OrdinalIgnoreCase) == 1))
					{
						return string.Empty;
					}
					return GetExistingParentDir(val);
				}
				return val;
			}
			else
			{
				if (!Directory.Exists("C:\\"))
					return string.Empty;
				return "C:\\";
			}
		}

		private string GetSearchTextFromMarkedItems()
		{
			var columnAndMarking = portfolioService.GetColumnAndMarking();
			var allMarked = new List<PortfolioElement>(portfolioService.GetMarkedElementProvider(columnAndMarking).Elements);
			// Null entries are removed before deduplication, and the content comparer merges
			// elements whose contents match.
			allMarked.RemoveAll(element => element == null);

			var uniqueMarked = new Set<PortfolioElement>(new ContentEqualityComparer<PortfolioElement>());
			uniqueMarked.AddRange(allMarked);
			
			// In order for the search pattern not to be too large
			// we limit the number of unique marked items
			if (uniqueMarked.Count > 2000)
			{
				ErrorReporter.ReportError(Resources.SearchMarkedInListsCaption, Resources.TooManyUniqueMarkedItems);
				return null;
			}

			StringBuilder sb = null;

			var i = 0;
			using (IEnumerator<PortfolioElement> enumerator = uniqueMarked.GetEnumerator())
			{
				// Each item adds a clause, with OR between clauses; for names alpha and beta the
				// result is Item::"alpha" OR Item::"beta".
				while (enumerator.MoveNext() && i <= 2000)
				{
					if (sb == null)
					{
						sb = new StringBuilder();
					}
					else
					{
						sb.Append(" OR ");
					}
					sb.Append("Item");
					sb.Append("::\"");
					if (enumerator.Current != null)
					{
						sb.Append(enumerator.Current.Name);
					}
					sb.Append('"');
					i++;
				}
			}

			if (sb != null)
			{
				return sb.ToString();
			}

			// No marked items leave the builder null, which gives an empty search text.
			return string.Empty;
		}

		private bool GetValueListFromMarked(out ListFromMarked listFromMarked)
		{
			listFromMarked = null;
			// Returns true only when the prompt ends with OK; on any other result the out value is
			// not to be used.
			if (portfolioService.PromptForListFromMarked(out listFromMarked) != PromptResult.Ok)
			{
				return false;
			}
			return true;
		}

		private void ImportPortfolioItemsOrStructureFromFile(string filter, string dialogTitle, PortfolioList targetList)
		{
			// A null target throws here, before any prompt or dialog appears.
			Robustness.ValidateArgumentNotNull("targetList", targetList);
			// The root confirmation applies only to item imports, which are recognised by an
			// ordinal match on the items filter; structure imports into the root are not prompted.
			if (StringExtensions.EqualsOrdinal(Resources.OpenPortfolioFileItemsFilter, filter) && targetList.NodeType == PortfolioNodeType.Root && portfolioService.PromptUserConfirmationForImportingElementsToRoot() == PromptResult.Cancel)
			{
				return;
			}
			if (openFileDialog == null)
			{
				openFileDialog = new OpenFileDialog();
			}
			var dialog = openFileDialog;
			PrepareFilePath(dialog);
			dialog.Filter = filter;
			dialog.Title = dialogTitle;
			// The filter and title are set each time because the same dialog serves both import
			// kinds.
			if(dialog.ShowDialog() == DialogResult.OK)
			{
				var filename = dialog.FileName;
				ErrorHandlingHelper.PerformWithErrorHandling(
					delegate
					{
						PortfolioRoot portfolio = PortfolioSerializer.GetPortfolioFromFile(new FileWrapper(filename));
						// A null result from the serializer ends the import quietly; otherwise the
						// file's lists are converted and merged into the target.
						if (portfolio != null)
						{
							PortfolioList list = PortfolioSerializer.ConvertAllPortfolioListsToTruePortfolioLists(portfolio);
							controller.MergePortfolioListIntoList(this, portfolioService, list, targetList);
						}
					}, ErrorReporter, Resources.AddItemsFailedTitle, Localization.Format(Resources.AddItemsFailedMessage, filename));
			}
		}

		private void PasteAtCommonAncestor(List<PortfolioList> selectedLists)
		{
			// The clipboard is read and parsed inside the wrapper, so bad or missing data is
			// reported as a paste failure instead of escaping.
			ErrorHandlingHelper.PerformWithErrorHandling(
				() => PasteAtSelectedList(GetClipboardDataObject(), selectedLists), 
				ErrorReporter, 
				Resources.PasteFailedTitle,
				Resources.PasteFailedMessage);
		}

		private void PasteAtSelectedList(IDataObject dataObject, List<PortfolioList> selectedLists)
		{
			PortfolioDataType type;
			// The payload is parsed first; data that parses but is not lists is then ignored with
			// no message.
			var lists = GetDataFromDropArguments(dataObject, out type).Lists;
			if (type != PortfolioDataType.Lists)
			{
				return;
			}
			PortfolioList list = controller.Portfolio;
			if (selectedLists.Count != 0)
			{
				list = FindCommonAncestor(selectedLists);
			}
			Robustness.Validate(list != null, "Could not find a suitable list to paste into.");
			// Pasted lists go in at position 0 of the common ancestor, or of the root when nothing
			// is selected.
			controller.AddLists(this, portfolioService, list, 0, lists);
		}

		private void PasteElements(IDataObject dataObject, PortfolioList parentList, int insertIndex)
		{
			var elements = GetElementsFromClipboardArguments(dataObject);
			// The index places the elements in the parent list: the element menu passes the
			// clicked index plus one to paste after that element, and the list menu passes 0.
			controller.AddElementsToList(this, portfolioService, elements, insertIndex, parentList);
		}

		private void PasteElementsWithErrorHandling(PortfolioList parentList, int insertIndex)
		{
			ErrorHandlingHelper.PerformWithErrorHandling(
				() => PasteElements(GetClipboardDataObject(), parentList, insertIndex), 
				ErrorReporter,
				Resources.PasteFailedTitle,
				Resources.PasteFailedMessage);
		}

		private void PasteListOrElements(List<PortfolioList> selectedLists)
		{
			// The clipboard format picks the paste path, and None pastes nothing; each path parses
			// the data again inside its own error handling.
			var type = GetPortfolioDataType(GetClipboardDataObject());

			switch (type)
			{
				case PortfolioDataType.Lists:
					PasteAtCommonAncestor(selectedLists);
					break;
				case PortfolioDataType.Elements:
					var parent = selectedLists.Count > 0 ? FindCommonAncestor(selectedLists) : controller.Portfolio;
					PasteElementsWithErrorHandling(parent, 0);
					break;
			}
		}

		/// <summary>
		/// Recurses through ParentList until a list reports IsRoot, then appends on the way back,
		/// so index 0 is the root and the last entry is the list itself.
		/// </summary>
		private List<PortfolioList> PathFromRoot(PortfolioList list)
		{
			if (list.IsRoot)
			{
				return new List<PortfolioList> {list};
			}
			var portfolioLists = PathFromRoot(list.ParentList);
			portfolioLists.Add(list);
			return portfolioLists;
		}

		private bool CanRunPortfolioRole(IEnumerable<PortfolioList> selectedLists)
		{
			var columnSelected = portfolioService.SelectedColumn != null;
			// The as-cast leaves null for a table that is not a DataTable, and such a table passes
			// the external check.
			var activeTable = portfolioService.GetActiveTable() as DataTable;
			// Requires a selected column, at least one selected list, and an active table that is
			// either not a DataTable or not external.
			return columnSelected && selectedLists.Any() &&  ( activeTable == null || !activeTable.IsExternal);
		}

		private void PrepareFilePath(FileDialog dialog)
		{
			var path = dialog.FileName;
			// The dialog always opens with an empty file name; the old name only decides the
			// starting folder.
			dialog.FileName = string.Empty;
			if (string.IsNullOrEmpty(path))
			{
				// With no previous name, the starting folder is used with a backslash added, so
				// the next step, which drops the last segment, keeps the folder itself: C:\dir
				// becomes C:\dir\ and then C:\dir again.
				path = dialog.InitialDirectory;
				if (path.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase) != path.Length)
				{
					path += "\\";
				}
			}
			if ((path != null) &&
				(path.IndexOf("\\", StringComparison.OrdinalIgnoreCase) > -1))
			{
				// Drops the file name, or the trailing backslash, to get the folder; a path with
				// no backslash leaves InitialDirectory unchanged.
				path = path.Substring(0, path.LastIndexOf("\\", StringComparison.OrdinalIgnoreCase));

				if (Directory.Exists(path))
				{
					dialog.InitialDirectory = path;
					return;
				}
				// A folder that no longer exists is replaced by its nearest existing parent, or by
				// an empty string when none is found.
				dialog.InitialDirectory = GetExistingParentDir(path);
			}
		}

		private void ShowElemDropdown(PortfolioList elementList, PortfolioElement element, int elementIndex)
		{
			if (contextMenu == null)
			{
				contextMenu = new ContextMenuStrip();
			}

		    var columnAndMarking = portfolioService.GetColumnAndMarking();
		    bool hasMarkedColumn = false;
		    if (columnAndMarking != null)
		    {
		        hasMarkedColumn = portfolioService.GetMarkedElementProvider(columnAndMarking).MayHaveElements;
		    }
		    // Every menu treats the portfolio as editable unless its access mode is
		    // ReadWithWriteUnavailable.
		    bool isEditable = controller.AccessMode != PortfolioAccessMode.ReadWithWriteUnavailable;

			contextMenu.Items.Clear();
			// This selection is taken when the menu is built and is used only by the Mark item;
			// export, cut, copy and delete read the active selection again when clicked.
			var selectedElements = view.GetActiveSelection();

			// MarkSelectedItems in element lists view
			var markSelectedItemsInListsViewMenuItem = new ToolStripMenuItem
			{
				Text = Resources.markSelectedItemsElementsListContextToolStripMenuItem_Text
			};
			markSelectedItemsInListsViewMenuItem.Click +=
				delegate
				{
					portfolioService.MarkItemsInDataset(selectedElements);
				};
			// The bold font shows Mark as the menu's main action.
			markSelectedItemsInListsViewMenuItem.Font = new Font(markSelectedItemsInListsViewMenuItem.Font, FontStyle.Bold);
			contextMenu.Items.Add(markSelectedItemsInListsViewMenuItem);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator
            
			AddToolStripItem(Resources.addMarkedListElementsViewContextToolStripMenuItem_Text, delegate
			{
				AddMarkedItemsToList(elementList);
			}, hasMarkedColumn && isEditable);
			AddToolStripItem(Resources.removeMarkedFromListElementsViewContextToolStripMenuItem_Text, delegate
			{
				RemoveMarkedItemsFromList(elementList);
			}, hasMarkedColumn && isEditable);
			AddToolStripItem(Resources.searchMarkedInListsElementsViewContextToolStripMenuItem_Text, delegate
			{
				UpdateSearchFromMarked();
			}, hasMarkedColumn);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.exportElementsListContextToolStripMenuItem_Text, delegate
			{
				ExportSelectedItems(view.GetActiveSelection());
			});
			AddToolStripItem(Resources.importElementsListContextToolStripMenuItem_Text, delegate
			{
				ImportPortfolioItemsOrStructureFromFile(Resources.OpenPortfolioFileItemsFilter, Resources.DialogTitleImportListItemsFromFile, elementList);
			}, isEditable);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.cutElementsListContextToolStripMenuItem_Text, delegate
			{
				CutCopySelectedElements(view.GetActiveSelection(), true);
			}, isEditable);
			AddToolStripItem(Resources.copyElementsListContextToolStripMenuItem_Text, delegate
			{
				CutCopySelectedElements(view.GetActiveSelection(), false);
			});
			AddToolStripItem(Resources.pasteElementsListContextToolStripMenuItem_Text, delegate
			{
				// Pasted elements go directly after the element that was right-clicked.
				PasteElementsWithErrorHandling(elementList, elementIndex + 1);
			}, isEditable && GetPortfolioDataType(GetClipboardDataObject()) == PortfolioDataType.Elements);
			AddToolStripItem(Resources.deleteElementsListContextToolStripMenuItem_Text, delegate
			{
				DeleteSelectedElements(view.GetActiveSelection(), DeleteReason.Delete);
			}, isEditable);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

            AddToolStripItem(Resources.selectAllElementsListContextToolStripMenuItem_Text, delegate { view.AddAllElementsToSelection(); });

            MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.propertiesElementsListContextToolStripMenuItem_Text, delegate
			{
				EditObjectProperties(element);
			});
			contextMenu.Show(Control.MousePosition);
		}

		private void ShowListDropdown(List<PortfolioList> selectedLists, bool hasPassiveSelection)
		{
			if (contextMenu == null)
			{
				contextMenu = new ContextMenuStrip();
			}
			contextMenu.Items.Clear();

			// A selection containing the root disables Cut and Delete below.
			bool selectionContainsRoot = selectedLists.Exists(l => l.IsRoot);
			bool isEditable = controller.AccessMode != PortfolioAccessMode.ReadWithWriteUnavailable;

			// The elements for the Mark item come from the selected lists, whether or not the
			// selection is passive.
			List<PortfolioElement> elementList = ListPanelWebView.ConvertListsToElements(selectedLists);

			var markItemsMenuItem = new ToolStripMenuItem
			{
				Text = Resources.markItemsListViewContextToolStripMenuItem_Text
			};
			markItemsMenuItem.Font = new Font(markItemsMenuItem.Font, FontStyle.Bold);
			markItemsMenuItem.Click += delegate
			{
				portfolioService.MarkItemsInDataset(elementList);
			};
			contextMenu.Items.Add(markItemsMenuItem);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddMarkedOptionsToContextMenu(selectedLists, isEditable);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			CreateImportMenu(selectedLists, isEditable);
			CreateExportMenu(selectedLists, hasPassiveSelection);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.createPortfolioRoleColumnToolStripMenuItem_Text, delegate
			{
				DoCreatePortfolioRoleColumn(selectedLists);
			}, CanRunPortfolioRole(selectedLists));

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			// The clipboard type is read once when the menu opens; any detected type, lists or
			// elements, enables Paste.
			var item = GetPortfolioDataType(GetClipboardDataObject());
			AddToolStripItem(Resources.cutListViewContextToolStripMenuItem_Text, delegate
			{
				CutCopySelectedLists(selectedLists, true);
			}, !selectionContainsRoot && isEditable);
			AddToolStripItem(Resources.copyListViewContextToolStripMenuItem_Text, delegate
			{
				CutCopySelectedLists(selectedLists, false);
			});
			AddToolStripItem(Resources.pasteListViewContextToolStripMenuItem_Text, delegate
			{
				PasteListOrElements(selectedLists);
			}, item != PortfolioDataType.None && isEditable);
			AddToolStripItem(Resources.deleteListViewContextToolStripMenuItem_Text, delegate
			{
				DeleteSelectedLists(DeleteReason.Delete, selectedLists);
			}, !selectionContainsRoot && isEditable);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.sortListsContextMenuItem_Text, delegate
			{
				// Sorts each selected list's elements in ascending natural string order.
				SortElementsInSelectedLists(PortfolioController.GetAscendingNaturalStringComparison<PortfolioElement>(), selectedLists);
			}, isEditable);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.propertiesListViewContextToolStripMenuItem_Text, delegate
			{
				// Properties edits only the first selected list and needs at least one list.
				EditObjectProperties(selectedLists.First());
			}, selectedLists.Count > 0 && isEditable);
			contextMenu.Show(Control.MousePosition);
		}

		private void ShowMenuDropdown(List<PortfolioList> selectedLists, bool hasPassiveSelection, bool autoSelect, bool sublists, bool searchVisible, Point location)
		{
			if (contextMenu == null)
			{
				contextMenu = new ContextMenuStrip();
			}
			bool isEditable = controller.AccessMode != PortfolioAccessMode.ReadWithWriteUnavailable;

			contextMenu.Items.Clear();
			// The check margin is turned on and the image margin off so the toggle items at the
			// bottom can show their checked state.
			contextMenu.ShowCheckMargin = true;
			contextMenu.ShowImageMargin = false;

			var markItemsMenuItem = new ToolStripMenuItem
			{
				Text = Resources.markItemsInDatasetToolStripMenuItem_Text
			};
			// A passive selection uses the elements of the selected lists, and otherwise the
			// active selection in the view is used; either way the set is fixed when the menu is
			// built.
			List<PortfolioElement> elementList = hasPassiveSelection ? ListPanelWebView.ConvertListsToElements(selectedLists) : view.GetActiveSelection();
			markItemsMenuItem.Click += delegate
			{
				portfolioService.MarkItemsInDataset(elementList);
			};
			contextMenu.Items.Add(markItemsMenuItem);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddMarkedOptionsToContextMenu(selectedLists, isEditable);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			CreateImportMenu(selectedLists, isEditable);
			CreateExportMenu(selectedLists, hasPassiveSelection);

			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			AddToolStripItem(Resources.createPortfolioRoleColumnToolStripMenuItem_Text, delegate
			{
				DoCreatePortfolioRoleColumn(selectedLists);
			}, CanRunPortfolioRole(selectedLists));
			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			var searchMenuItem = new ToolStripMenuItem
			{
				Text = Resources.searchToolStripMenuItem_Text,
				CheckState = CheckState.Checked,
				Checked = searchVisible
			};
			searchMenuItem.Click += delegate
			{
				view.ToggleSearch();
			};
			contextMenu.Items.Add(searchMenuItem);
			MenuHelper.AddSeparator(contextMenu.Items); // Seperator

			var autoMarkMenuItem = new ToolStripMenuItem
			{
				Text = Resources.autoMarkMenuItem_Text,
				CheckState = CheckState.Checked,
				Checked = autoSelect
			};
			autoMarkMenuItem.Click += delegate
			{
				view.ToggleAutoSelect();
			};
			contextMenu.Items.Add(autoMarkMenuItem);

			var showSublistsMenuItem = new ToolStripMenuItem
			{
				Text = Resources.showAllSubListsToolStripMenuItem_Text,
				CheckState = CheckState.Checked,
				Checked = sublists
			};
			showSublistsMenuItem.Click += delegate
			{
				view.ToggleSublists();
			};
			contextMenu.Items.Add(showSublistsMenuItem);
			// The location from the message is converted from host to screen coordinates, and the
			// menu opens below and to the right of that point.
			contextMenu.Show(Host.PointToScreen(location), ToolStripDropDownDirection.BelowRight);
		}

		private void SortElementsInSelectedLists(Comparison<PortfolioElement> comparison, IEnumerable<PortfolioList> listsToSort)
		{
			ErrorHandlingHelper.PerformWithErrorHandling(delegate
			{
					// Sort failures are caught and reported with the sort title and message.
					controller.SortLists(this, portfolioService, listsToSort, comparison);
			}, ErrorReporter, Resources.SortFailedTitle, Resources.SortFailedMessage);
		}
	}
}
