/*
 * Keeps the client's popover panel controls in sync with the filter, bookmark and collaboration
 * panels of the document's active page. A static registry lists those panel types with
 * display-name getters and client init functions. On construction the controller subscribes to
 * panel changes on the active page, which queue an update script, and to active-page switches,
 * which rebuild wasPopped. Client callbacks identify a panel by its type-id name to create, toggle
 * or dock it. wasPopped remembers each panel's last seen popover state so that a show call goes
 * out only on the change into popover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms
{
	internal sealed class PopoverController : WebControlBase
	{
		private readonly Document document;
		/// <summary>
		/// Last popover state seen per panel type, holding only types whose panel existed on the
		/// active page when checked.
		/// </summary>
		private readonly Dictionary<TypeIdentifier, bool> wasPopped = new Dictionary<TypeIdentifier, bool>();
		/// <summary>
		/// Built once per process and shared by all instances; its order sets the order of the
		/// emitted scripts.
		/// </summary>
		private static readonly PopoverController.PopupPanel[] popupPanels = GetRegisteredPopupPanels().ToArray();

		private class PopupPanel
		{
			private readonly Func<string> displayNameGetter;

			public TypeIdentifier TypeId { get; private set; }

			public string DisplayName
			{
				// The getter runs on every read, so the name is fetched again each time a bundle
				// is built.
				get { return displayNameGetter.Invoke(); }
			}

			public string InitMethod { get; private set; }

			public PopupPanel(TypeIdentifier typeId, Func<string> displayNameGetter, string initMethod)
			{
				this.displayNameGetter = displayNameGetter;
				TypeId = typeId;
				InitMethod = initMethod;
			}
		}

		public PopoverController(Document document)
		{
			this.document = document;
			// The inner trigger is rebuilt for each active page. It fires when that page's panel
			// collection changes, or when Visible or PanelState changes on any Panel beneath it.
			Trigger pageTrigger = Trigger.CreateMutablePropertyTrigger<Page>(document, Document.PropertyNames.ActivePageReference, page => Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(page.Panels, PanelCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(page.Panels, typeof(Panel), Panel.PropertyNames.Visible, Panel.PropertyNames.PanelState)));
			EventManager.AddEventHandler(() => EnqueueScript("UpdateClientPanelState", UpdateClientPanelState), pageTrigger);
			// On a page switch the map is rebuilt from the new page. Panels that are already
			// popped there therefore do not produce a show call.
			EventManager.AddEventHandler(UpdateWasPopped,
				Trigger.CreatePropertyTrigger(document, Document.PropertyNames.ActivePageReference));
			// Seeds the map for the page active at construction, for the same reason.
			UpdateWasPopped();
		}

		/// <summary>
		/// Linear ordinal match on the type-id name; returns null for unknown names.
		/// </summary>
		private static PopupPanel GetPopupPanel(string typeId)
		{
			foreach (PopupPanel popupPanel in popupPanels)
			{
				if (popupPanel.TypeId.Name.Equals(typeId, StringComparison.Ordinal))
					return popupPanel;
			}
			return null;
		}

		private static IEnumerable<PopupPanel> GetRegisteredPopupPanels()
		{
			yield return new PopupPanel(PanelTypeIdentifiers.FilterPanel, () =>
				Dxp.Application.Properties.Resources.FilterPanelTitle, "Elteno.FilterPanel.initialize");
			yield return new PopupPanel(PanelTypeIdentifiers.BookmarkPanel2, () =>
				Dxp.Application.Properties.Resources.BookmarkPanelTitle, "Elteno.BookmarkPanel.initialize");
			yield return new PopupPanel(PanelTypeIdentifiers.CollaborationPanel,
				() => Dxp.Application.Properties.Resources.WebPagePanelDisplayName, "Elteno.WebPagePanel.initialize");
		}

		protected override bool IsScriptNode => true;

		/// <summary>
		/// When there is no active page, or the argument names no registered panel, the call is
		/// reported as handled and never reaches the base class.
		/// </summary>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			Page page = document.ActivePageReference;
			if (page == null)
				return true;
			PopoverController.PopupPanel popupPanel = GetPopupPanel(arguments);
			if (popupPanel == null)
				return true;
            TypeIdentifier typeId = popupPanel.TypeId;
            if ("CreatePanel".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
			    Panel panel;
                // A missing panel is added inside an invisible transaction and hidden at once.
                if (!page.Panels.TryGetPanel(typeId, out panel))
                {
                    page.Panels.Transactions.ExecuteInvisibleTransaction(() =>
                    {
                        panel = page.Panels.AddNew(typeId);
                        panel.Visible = false;
                    });
                }
                // Only a docked panel is made visible. A panel in another state keeps its
                // visibility.
                if (panel.PanelState == PanelState.Docked)
                {
                    panel.Visible = true;
                }
                return true;
			}
			if ("TogglePanelVisibility".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Panel panel2;
				// Does nothing when the panel does not exist.
				if (page.Panels.TryGetPanel(typeId, out panel2))
					panel2.Visible = !panel2.Visible;
				return true;
			}
			if ("DockPanel".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Panel panel3;
				if (page.Panels.TryGetPanel(typeId, out panel3))
				{
					panel3.Visible = true;
					panel3.PanelState = PanelState.Docked;
				}
				return true;
			}
			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		/// <summary>
		/// Emits one initialize call per registered panel. InitMethod is inserted unquoted, so the
		/// client receives a function reference, e.g.
		/// Elteno.PopoverPanel.initialize('id',{…},Elteno.FilterPanel.initialize);
		/// </summary>
		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);
			StringBuilder sb = new StringBuilder();
			foreach (PopoverController.PopupPanel popupPanel in popupPanels)
			{
                Panel panel = GetPanel(popupPanel);
                JsonBundle panelBundle = CreateBundle(popupPanel, panel);
                sb.AppendFormat("Elteno.PopoverPanel.initialize('{0}',{1},{2});", Id, panelBundle.ToJson(), popupPanel.InitMethod);
			}
			scripts.Add(new ScriptChange(sb.ToString()));
		}

		/// <summary>
		/// With no panel, both IsDocked and IsPopped are false. Disabled depends only on whether a
		/// page is active.
		/// </summary>
		private JsonBundle CreateBundle(PopupPanel popupPanel, Panel panel)
		{
			JsonBundle bundle = new JsonBundle();
			bundle["Name"] = popupPanel.TypeId.Name;
            bundle["DisplayName"] = popupPanel.DisplayName;
            bundle["Disabled"] = document.ActivePageReference == null;
            bundle["HasPanel"] = panel != null;
            if (panel != null)
            {
                bundle["IsDocked"] = panel.PanelState == PanelState.Docked;
                bundle["IsPopped"] = panel.PanelState == PanelState.Popover;
            }
            else
            {
                bundle["IsDocked"] = false;
                bundle["IsPopped"] = false;
            }
			return bundle;
		}

        /// <summary>
        /// Returns null when no page is active or the page lacks that panel type.
        /// </summary>
        private Panel GetPanel(PopupPanel popupPanel)
        {
            Page page = document.ActivePageReference;
            Panel panel;
            if (page != null && page.Panels.TryGetPanel(popupPanel.TypeId, out panel))
            {
                return panel;
            }
            return null;
        }


        /// <summary>
        /// Always sends an update per panel, but appends show only when the state goes from not
        /// popped to popped. Example: last stored false and now Popover emits show and stores true,
        /// and a later call still in Popover emits nothing. A missing entry counts as not popped.
        /// </summary>
        private void UpdateClientPanelState(StringBuilder sb)
		{
            foreach (PopoverController.PopupPanel popupPanel in popupPanels)
            {
                Panel panel = GetPanel(popupPanel);
                JsonBundle panelBundle = CreateBundle(popupPanel, panel);
                sb.AppendFormat("Elteno.PopoverPanel.update({0});", panelBundle.ToJson());
                if (panel != null)
                {
                    bool poppedNow = panel.PanelState == PanelState.Popover;
                    if (!wasPopped.ContainsKey(popupPanel.TypeId))
                    {
                        wasPopped[popupPanel.TypeId] = false;
                    }
                    if (!wasPopped[popupPanel.TypeId] && poppedNow)
                    {
                        sb.AppendFormat("Elteno.PopoverPanel.show('{0}');", popupPanel.TypeId.Name);
                    }
                    wasPopped[popupPanel.TypeId] = poppedNow;
                }
            }
        }

        /// <summary>
        /// Clearing first drops entries for panels of the previous page.
        /// </summary>
        void UpdateWasPopped()
        {
            wasPopped.Clear();
            foreach (PopoverController.PopupPanel popupPanel in popupPanels)
            {
                Panel panel = GetPanel(popupPanel);
                if (panel != null)
                    wasPopped[popupPanel.TypeId] = panel.PanelState == PanelState.Popover;
            }
        }
	}
}
