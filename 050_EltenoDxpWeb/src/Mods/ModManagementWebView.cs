/*
 * Hosts the mod-management web view, which shows trust reviews and version-replacement
 * confirmation dialogs and runs the add, install or replace work once the user answers. The add
 * and replace entry points, including the static details and switch helpers that reach this
 * instance through the registry, first call PromptForTrust. If it opens a review, the same call is
 * retried from the review's close handler, but only once the mod is trusted. A confirmation stores
 * onConfirmed and onCancel and sends a script to the page, and the page's "Confirmation" reply
 * runs one of them and clears both. modCards holds the definitions shown in the open dialog, under
 * a lock because icon reads arrive on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Web.Mods
{
	/// <internal/>
	[DoNotUseOutsideAssembly]
	internal sealed class ModManagementWebView : NonDocumentWebView
	{
		/// <summary>
		/// Created in the constructor and released in Dispose.
		/// </summary>
		private DisposeTracker disposeTracker;
		/// <summary>
		/// The definitions shown in the open confirmation, replaced as a set by AddModCards and
		/// read by icon requests and certificate export. Every access locks the list.
		/// </summary>
		private readonly List<IModCardData> modCards = new List<IModCardData>();

		private readonly IWebAnalysis webAnalysis;

		/// <summary>
		/// These callbacks belong to the one pending prompt; a new prompt overwrites them, and the
		/// page's reply runs one and clears both.
		/// </summary>
		private Action onCancel;
		private Action onConfirmed;

		public ModManagementWebView(IWebAnalysis webAnalysis) : base(webAnalysis)
		{
			disposeTracker = DisposeTrackerLog<ModManagementWebView>.CreateDisposeTracker();
			this.webAnalysis = webAnalysis;
		}

		private AnalysisApplication AnalysisApplication => webAnalysis.AnalysisApplication;

		private Document Document => AnalysisApplication.Document;

		/// <summary>
		/// The issues are joined into one text, and a null summary falls back to the
		/// manifest-not-valid text.
		/// </summary>
		public static void AddFailedToReadModNotification(NotificationService notificationService,
			 string summary, params string[] issues)
		{
			notificationService.AddErrorNotification(
				Resources.ModVisualizationWebView___ErrorNotification_FailedToReadMod,
				summary ?? Resources.ModVisualizationWebView_ErrorNotificationSummary_ManifestIsNotValid,
				issues.UnLines());
		}

		/// <summary>
		/// Create a details visualization.
		/// </summary>
		public static void CreateDetailsVisualization(VisualContent masterVisualContent, AvailableMod detailsMod)
		{
			if (detailsMod.Location != ModLocation.Installed)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to create details visualization for a mod that is not installed");
			}

			// The callback runs only after trust and any confirmation, and the visual content may
			// have been detached by then, so it is checked first.
			Find(masterVisualContent).AddModWithConfirmation(detailsMod.Definition, detailsMod.Origin, managedMod =>
			{
				if (!masterVisualContent.IsAttached)
				{
					return;
				}
				DataTable dataTable = VisualContent.GetDataTable(masterVisualContent);
				masterVisualContent.CreateDetailsVisualization(dataTable, VisualTypeIdentifiers.Mod, null, visual =>
				{
					visual.TypeId = VisualTypeIdentifiers.Mod;
					visual.As<ModVisualization>().ModReference = managedMod;
				});
			});
		}

		public static ModManagementWebView Find(IServiceProvider serviceProvider)
		{
			return serviceProvider.RequireService<AnalysisViewWebViewRegistry>().GetView<ModManagementWebView>(null).ValidateNotNull();
		}

		public static void SwitchVisualization(Visual target, AvailableMod modToSwitchTo)
		{
			if (modToSwitchTo.Location != ModLocation.Installed)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to switch to a mod that is not installed");
			}

			// The action is logged before TypeId changes, so target.TypeId.Name is still the old
			// type.
			Find(target).AddModWithConfirmation(modToSwitchTo.Definition, modToSwitchTo.Origin, managedMod =>
			{
				if (!target.IsAttached)
				{
					return;
				}
				AnalysisApplication.LogAction(AnalysisAction.SwitchVisualization, true, target.TypeId.Name, VisualTypeIdentifiers.Mod.Name, managedMod.ModDefinition.Description);
				target.TypeId = VisualTypeIdentifiers.Mod;
				target.As<ModVisualization>().ModReference = managedMod;
			});
		}

		/// <summary>
		/// If no review is needed, onTrusted runs at once. Otherwise the review's close handler
		/// runs it later, and only if the mod became trusted.
		/// </summary>
		public void AddExistingModWithTrustCheck(ManagedModDefinition managedModDefinition, Action onTrusted)
		{
			if (!PromptForTrust(managedModDefinition.ModDefinition, onTrusted))
			{
				onTrusted();
			}
		}

		public void AddModWithConfirmation(ModDefinition modDefinition, ModOrigin modOrigin, Action<ManagedModDefinition> action, Action cancelAction = null)
		{
			// The retry re-enters this method with the same arguments, so after a successful
			// review the trust check passes and the add continues.
			if (PromptForTrust(modDefinition, () => AddModWithConfirmation(modDefinition, modOrigin, action, cancelAction)))
			{
				return;
			}
			var document = Document;
			// With no document, or a null confirmation, nothing happens and neither the action nor
			// cancelAction runs.
			var addConfirmation = document?.ModManager.AddWithConfirmation(modDefinition, modOrigin);
			if (addConfirmation == null)
			{
				return;
			}
			// Either way, Confirm and the action run inside one transaction: after the user
			// confirms, or right away when no confirmation is required.
			if (addConfirmation.ConfirmationRequired)
			{
				ReplaceConfirmation(addConfirmation.Message,
				addConfirmation.ExistingMod, addConfirmation.ExistingModOrigin,
				addConfirmation.NewMod, addConfirmation.NewModOrigin,
				() => document.Transactions.ExecuteTransaction(() =>
				{
					var mod = addConfirmation.Confirm();
					// Confirm can return null, and then the action is skipped.
					if (mod != null)
					{
						action(mod);
					}
				}), cancelAction);
			}
			else
			{
				document.Transactions.ExecuteTransaction(() =>
				{
					var mod = addConfirmation.Confirm();
					if (mod != null)
					{
						action(mod);
					}
				});
			}
		}

		public void InstallModWithConfirmation(ModDefinition modDefinition, ModOrigin modOrigin)
		{
			var installedMods = webAnalysis.RequireService<InstalledMods>();
			// An installed entry with a null Definition is replaced without a prompt.
			if (installedMods.TryGet(modDefinition.Id, out var installedModToReplace))
			{
				ModDefinition definition = installedModToReplace.Definition;
				if (definition == null)
				{
					installedMods.InstallAndSavePreference(modDefinition, modOrigin);
					return;
				}
				// The new definition's trust state is synced before its card is built for the
				// dialog.
				modDefinition.SyncTrustBeforeAdd();
				ReplaceConfirmation(
					WebControlResources.ModManagementWebView_ReplacePinnedModText,
					definition,
					installedModToReplace.Origin, modDefinition, modOrigin,
					//replace call not relevant
					() => installedMods.InstallAndSavePreference(modDefinition, modOrigin),
					//no cancel needed
					null);
			}
			else
			{
				installedMods.InstallAndSavePreference(modDefinition, modOrigin);
			}
		}

		/// <summary>
		/// With suppressPrompt set, the replace runs in a transaction immediately. Otherwise it
		/// waits for the page's confirm, and cancelAction runs on any other reply.
		/// </summary>
		public void ReplaceModWithConfirmation(ManagedModDefinition existing, ModDefinition replacing, ModOrigin replacingOrigin, Action<ManagedModDefinition> replaceAction, Action cancelAction, bool suppressPrompt)
		{
			void ReplaceAction()
			{
				// Hack: We want to do the Replace on the object that "TheUpdater" provides, but if the
				// transactions or updates have been messed up then that object might not be valid anymore.
				// Therefore we fetch the object again before the replace action. This doesn't solve the user's
				// problem since he or she still have a now outdated dialog. However, the updater logic still
				// provides us with the protection that the ModManager should always contain the latest mods
				// of a given type.
				if (!existing.Context.GetAncestor<ModManager>().TryGet(replacing.Id, out var managedMod))
				{
					managedMod = existing;
				}
				// Do the actual replace
				managedMod.Replace(replacing, replacingOrigin);
				replaceAction(managedMod);
			}

			// The same retry pattern as AddModWithConfirmation: the call repeats after a
			// successful trust review.
			if (PromptForTrust(replacing, () => ReplaceModWithConfirmation(existing, replacing, replacingOrigin, replaceAction, cancelAction, suppressPrompt)))
			{
				return;
			}
			if (suppressPrompt)
			{
				existing.Transactions.ExecuteTransaction(ReplaceAction);
			}
			else
			{
				// The replace runs later, in a transaction on the existing definition. The cards
				// are stored before the script is sent so that the page's icon reads find them.
				onConfirmed = () => existing.Transactions.ExecuteTransaction(ReplaceAction);
				onCancel = cancelAction;

				AddModCards(existing.ModDefinition, replacing);
				var argsBundle = CreateArgsBundle(
					WebControlResources.ModManagementWebView_ReplaceModWithConfirmationTitle,
					WebControlResources.ModManagementWebView_ReplaceModWithConfirmationText,
					existing.ModDefinition, existing.ModOrigin,
					replacing, replacingOrigin);
				Update("Elteno.Mods.ModManagement.promptForConfirmation({0});", argsBundle.ToJson());
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The list is cleared under the same lock that guards the background reads.
				DisposeTracker.DisposeAndClear(ref disposeTracker);
				lock (modCards)
				{
					modCards.Clear();
				}
			}
			base.Dispose(disposing);
		}

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			// The view's Id is passed so the page script can address this view.
			scriptBuilder.AppendFormat("Elteno.Mods.ModManagement.initialize('{0}');", Id);
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			// Any argument other than "confirm" counts as a cancel. Both callbacks are cleared
			// afterwards, so a second reply does nothing.
			if ("Confirmation".EqualsOrdinal(method))
			{
				if ("confirm".EqualsOrdinal(args))
				{
					onConfirmed?.Invoke();
				}
				else
				{
					onCancel?.Invoke();
				}
				onCancel = null;
				onConfirmed = null;
				return;
			}

			if ("exportCertificate".Equals(method, StringComparison.Ordinal))
			{
				IModCardData modCardData;
				lock (modCards)
				{
					// Finds the card whose metadata hash equals args; if none matches, null goes
					// to the export tool.
					modCardData = modCards?.FirstOrDefault(mc => mc.GetMetadata().Hash.EqualsOrdinal(args));
				}
				CertificateExportTool.ExportModCertificate(Document, modCardData);
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			lock (modCards)
			{
				// The lock is held for the whole read, so the cards cannot change mid-request. A
				// null result falls through to the base handler.
				var result = ModSvgIcon.WebViewRead(method, args, modCards.ToArray());
				if (result != null)
				{
					return result;
				}
			}
			return base.InvokeReadOnBackgroundThreadCore(method, args);
		}

		private static JsonBundle CreateArgsBundle(string title, string message,
			ModDefinition thisMod, ModOrigin thisOrigin, ModDefinition otherMod, ModOrigin otherOrigin)
		{
			JsonBundle CreateCardItem(string cardTitle, ModDefinition modDefinition, ModOrigin origin)
			{
				// Library origins show their path, and all others show a "not saved in library"
				// text.
				bool isSavedInLibrary = origin.Origin == ModOrigin.OriginValue.Library;
				var originText = isSavedInLibrary ? Resources.ModManagementWebView_SelectVersionDialog_LibraryPath.Printf(origin.Value) : Resources.ModManagementWebView_SelectVersionDialog_NotSavedInLibrary;
				return modDefinition.GetCardBundle()
					.Add("title", cardTitle)
					.Add("originText", originText)
					.Add("isSavedInLibrary", isSavedInLibrary);
			}

			// The first definition and origin become the "existingMod" card, and the second become
			// "newMod".
			return new JsonBundle()
				.Add("title", title)
				.Add("message", message)
				.Add("existingMod", CreateCardItem(Resources.ModManagementWebView_SelectVersionDialog_ExistingVersion, thisMod, thisOrigin))
				.Add("newMod", CreateCardItem(Resources.ModManagementWebView_SelectVersionDialog_NewVersion, otherMod, otherOrigin));
		}

		private void AddModCards(params ModDefinition[] modDefinitions)
		{
			lock (modCards)
			{
				// The list is cleared first, so it only ever holds the current dialog's cards.
				modCards.Clear();
				modCards.AddRange(modDefinitions);
			}
		}

		private bool PromptForTrust(ModDefinition modDefinition, Action onTrusted)
		{
			// When SyncTrustBeforeAdd returns false, a review view is added as a child and true is
			// returned, so the caller stops; its work resumes through onTrusted. Otherwise false
			// lets the caller go on.
			if (!modDefinition.SyncTrustBeforeAdd())
			{
				var reviewWebView = new ReviewModTrustWebView(webAnalysis.AnalysisApplication, false, modDefinition);
				EventHandler eventHandler = null;
				// Whatever the outcome, the handler removes the child, unsubscribes itself and
				// disposes the review. Declining trust just closes it without running onTrusted.
				eventHandler = (sender, args) =>
				{
					using (reviewWebView)
					{
						RemoveChild(reviewWebView);
						reviewWebView.OnClose -= eventHandler;
						if (modDefinition.IsTrusted(null))
						{
							onTrusted();
						}
					}
				};
				reviewWebView.OnClose += eventHandler;
				AddChild(reviewWebView);
				Update(reviewWebView.GetInitializationScripts());
				return true;
			}
			return false;
		}

		private void ReplaceConfirmation(string message,
			ModDefinition thisMod, ModOrigin thisOrigin,
			ModDefinition otherMod, ModOrigin otherOrigin,
			Action onConfirm, Action onCancel = null)
		{
			// A new confirmation overwrites any pending callbacks; onConfirm is passed through
			// ValidateNotNull, while onCancel may be null.
			this.onConfirmed = onConfirm.ValidateNotNull();
			this.onCancel = onCancel;

			var argsBundle = CreateArgsBundle(
				Resources.ModManagementWebView_SelectVersionDialog_Title,
				message,
				thisMod, thisOrigin,
				otherMod, otherOrigin);
			AddModCards(thisMod, otherMod);
			Update("Elteno.Mods.ModManagement.promptForConfirmation({0});", argsBundle.ToJson());
		}
	}
}
