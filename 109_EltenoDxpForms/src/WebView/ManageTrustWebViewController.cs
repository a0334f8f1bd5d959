/*
 * Handles messages published by the trust-management web page and routes each topic subject to a
 * handler that acts on the open analysis document. Trust-hash strings from a message are parsed
 * first. A legacy hash is matched against the document's managed script definitions, then against
 * its data-function scripts, and a typed hash is resolved to a signed entity. Granting or revoking
 * the current user's approval changes the matched item and tells the pinned function definitions
 * when a data function's approval changed. It also posts a reload notice for each data table that
 * contains an affected node.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Framework.Scripting;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Elteno.Dxp.Forms.WebView
{
	[DoNotUseOutsideAssembly]
	internal sealed class ManageTrustWebViewController : WebViewController
	{
		/// <summary>
		/// Taken from the view's services once at construction; each handler reads the
		/// application's current Document again, so a document opened or closed later is seen.
		/// </summary>
		private readonly AnalysisApplication analysisApplication;
		private readonly PinnedFunctionDefinitions pinnedFunctionDefinitions;

		public ManageTrustWebViewController(ManageTrustWebView view) : base(view)
		{
			this.analysisApplication = view.RequireService<AnalysisApplication>();
			this.pinnedFunctionDefinitions = view.RequireService<PinnedFunctionDefinitions>();
		}

		/// <summary>
		/// Every known subject returns true after handling, so the base class never sees it; any
		/// other subject is passed to the base, and the base's result is returned.
		/// </summary>
		protected override bool HandleTopicPublished(PageBusTopic topic, JsonBundle message)
		{
			switch (topic.Subject)
			{
				default:
					return base.HandleTopicPublished(topic, message);
				case "elteno.reviewtrustable":
					this.Review(message);
					break;
				case "elteno.trustunknowntrustables":
					this.TrustUnknownTrustables(message);
					break;
				case "elteno.visuals.showhelp":
					// A host that is not a MainForm falls back to the current main form.
					object host = this.Host;
					(host as MainForm ?? MainForm.Current).ShowHelp(message.GetString("topicId"));
					break;
				case "elteno.showtrustdialog":
					var trustableTypedHash = ManageTrustWebView.TrustableTypedHash.FromTypedHashString(message.GetString("TrustableTypedHash"));
					ManageTrustDialog.Show(this.analysisApplication, trustableTypedHash);
					break;
				case "elteno.showmyaccount":
					var libraryManager = this.analysisApplication.RequireService<LibraryManager>();
					// The fragment path is appended directly to the server's AbsoluteUri, with no
					// separator added here.
					WebLink.Open(libraryManager.InternalLibraryManager.ConnectivityService.ServerPublicUri.AbsoluteUri + "elteno/#/myAccount");
					break;
				case "elteno.revokescripttrust":
					this.RevokeScriptTrust(message);
					break;
			}
			return true;
		}

		/// <summary>
		/// Only legacy hashes are acted on; a hash that yields no legacy form does nothing. Script
		/// definitions are searched before data functions, hashes are compared ordinally, and only
		/// the first match is revoked.
		/// </summary>
		private void RevokeScriptTrust(JsonBundle message)
		{
			Document document = this.analysisApplication.Document;
			if (document == null)
			{
				return;
			}
			string legacyTypedHash = null;
			// The null-conditional call compared with true skips the block both when parsing gives
			// null and when no legacy hash can be extracted.
			if (ManageTrustWebView.TrustableTypedHash.FromTypedHashString(message.GetString("TrustableTypedHash"))?.TryGetLegacyTrustHash(out legacyTypedHash) == true)
			{
				ManagedScriptDefinition managedScriptDefinition = document.ScriptManager.GetManagedScripts().FirstOrDefault((ManagedScriptDefinition script) => script.ScriptDefinition.Hash.EqualsOrdinal(legacyTypedHash));
				if (managedScriptDefinition != null)
				{
					this.RevokeTrust(managedScriptDefinition);
					return;
				}
				IManagedScript managedScript = document.GetDataFunctionScripts().FirstOrDefault((IManagedScript script) => script.TrustApproval.Hash.EqualsOrdinal(legacyTypedHash));
				if (managedScript != null)
				{
					this.RevokeTrust(managedScript);
				}
			}
		}

		/// <summary>
		/// Tries the legacy path first and returns once a script or data function is found. If the
		/// legacy hash matches nothing, or there is none, control falls through to the typed-hash
		/// path.
		/// </summary>
		private void Review(JsonBundle message)
		{
			Document document = this.analysisApplication.Document;
			if (document == null)
			{
				return;
			}
			ManageTrustWebView.TrustableTypedHash trustableTypedHash = ManageTrustWebView.TrustableTypedHash.FromTypedHashString(message.GetString("TrustableTypedHash"));
			string legacyTypedHash = null;
			if (trustableTypedHash?.TryGetLegacyTrustHash(out legacyTypedHash) == true)
			{
				ScriptManager scriptManager = document.ScriptManager;
				ManagedScriptDefinition managedScriptDefinition = scriptManager.GetManagedScripts().FirstOrDefault((ManagedScriptDefinition script) => script.ScriptDefinition.Hash.EqualsOrdinal(legacyTypedHash));
				if (managedScriptDefinition != null)
				{
					ManageTrustWebViewController.ReviewScript(managedScriptDefinition, scriptManager);
					return;
				}
				IManagedScript managedScript = document.GetDataFunctionScripts().FirstOrDefault((IManagedScript script) => script.TrustApproval.Hash.EqualsOrdinal(legacyTypedHash));
				if (managedScript != null)
				{
					this.ReviewDataFunction(managedScript);
					return;
				}
			}
			TypedHash typedHash = null;
			if (trustableTypedHash?.TryGetTypedHash(out typedHash) == true)
			{
				// BeginInvoke queues the dialog on the main form's thread, so it opens after this
				// handler returns; the signed entity is looked up only when the queued delegate
				// runs.
				MainForm.Current.BeginInvoke(new Action(delegate()
				{
					ISignedEntity signedEntity;
					if (document.TryGetSignedEntity(typedHash, out signedEntity))
					{
						using (ReviewTrustDialog reviewTrustDialog = new ReviewTrustDialog(ReviewTrustWebView.Create(this.analysisApplication, true, signedEntity)))
						{
							reviewTrustDialog.ShowDialog(MainForm.Current);
						}
					}
				}));
			}
		}

		/// <summary>
		/// Adds an approval only when the identity is not yet approved by the current user for the
		/// Web client. In that case it returns the function's document locations and sets
		/// trustChanged; otherwise it returns an empty list and trustChanged stays false.
		/// </summary>
		private static IEnumerable<DocumentNode> TrustDataFunction(IManagedScript managedDataFunction, out bool trustChanged)
		{
			List<DocumentNode> list = new List<DocumentNode>();
			trustChanged = false;
			if (!managedDataFunction.Identity.IsApprovedByCurrentUser(ClientType.Web))
			{
				managedDataFunction.AddAdditionalApprovalForCurrentUser();
				list.AddRange(managedDataFunction.GetLocations());
				trustChanged = true;
			}
			return list;
		}

		/// <summary>
		/// The definition is replaced by a new instance carrying the extra approval, not changed in
		/// place, and the managed script node itself is reported as affected. An already approved
		/// script yields an empty list.
		/// </summary>
		private static IEnumerable<DocumentNode> TrustScript(ManagedScriptDefinition managedScript)
		{
			List<DocumentNode> list = new List<DocumentNode>();
			if (!managedScript.ScriptDefinition.IsApprovedByCurrentUser(ClientType.Web))
			{
				managedScript.ScriptDefinition = managedScript.ScriptDefinition.CreateNewWithAdditionalApproval();
				list.Add(managedScript);
			}
			return list;
		}

		/// <summary>
		/// Picks one of three ways to run the action. Inside a running progress operation it
		/// becomes a subtask. With an idle command history it starts a new progress operation.
		/// Otherwise it runs directly, without progress. Nothing runs when no document is open.
		/// </summary>
		private void ExecuteWithProgress(string text, ProgressOperation action)
		{
			Document document = this.analysisApplication.Document;
			if (document == null)
			{
				return;
			}
			ProgressService progressService = document.RequireService<ProgressService>();
			if (progressService.InProgress)
			{
				ProgressService.CurrentProgress.ExecuteSubtask(text, action);
				return;
			}
			if (document.CommandHistory.IsIdle)
			{
				try
				{
					progressService.ExecuteWithProgress(WebControlResources.MainFormManageTrust, text, action);
					return;
				}
				catch (CanceledException)
				{
					return;
				}
			}
			action();
		}

		/// <summary>
		/// Maps each node to its nearest DataTable ancestor, removes duplicates and nodes with no
		/// table, and posts one notice per table. Example: three nodes, two under table A and one
		/// with no table ancestor, give a single notice for A.
		/// </summary>
		private void NotifyForDataTableReload(IEnumerable<DocumentNode> affectedNodes)
		{
			NotificationService notificationService = this.analysisApplication.Document?.Context.GetService<NotificationService>();
			foreach (DataTable dataTable in from t in (from node in affectedNodes
			select node.Context.GetAncestor<DataTable>()).Distinct<DataTable>()
			where t != null
			select t)
			{
				notificationService.AddNotification(NotificationType.Information, new ReloadDataAfterScriptTrustWarning(dataTable));
			}
		}

		/// <summary>
		/// The dialog is told whether the function is neither approved nor trusted. If the user
		/// confirms with OK, approval is added inside a document transaction, and a reload is
		/// requested for the affected tables.
		/// </summary>
		private void ReviewDataFunction(IManagedScript managedDataFunction)
		{
			bool isUntrusted = !managedDataFunction.Identity.IsApprovedOrTrusted();
			string text = managedDataFunction.ScriptCode;
			ScintillaTextBox.Language language;
			// Any executor other than the Python one is shown with R highlighting.
			if (managedDataFunction.ServiceType.Equals(DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor))
			{
				language = ScintillaTextBox.Language.Python;
			}
			else
			{
				language = ScintillaTextBox.Language.R;
			}
			// A function whose code is blank shows its service type's display name as plain text,
			// with highlighting turned off.
			if (string.IsNullOrWhiteSpace(text))
			{
				text = managedDataFunction.ServiceType.DisplayName.Printf(Array.Empty<object>());
				language = ScintillaTextBox.Language.None;
			}
			using (ViewScriptDialog viewScriptDialog = new ViewScriptDialog(managedDataFunction.DisplayName, managedDataFunction.Description, managedDataFunction.GetLocations(), text, language, isUntrusted))
			{
				if (viewScriptDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					List<DocumentNode> affectedNodes = new List<DocumentNode>();
					bool trustChanged = false;
					// If the document has closed in the meantime, the transaction is skipped,
					// trustChanged stays false and affectedNodes stays empty, so no notices
					// follow.
					this.analysisApplication.Document?.Transactions.ExecuteTransaction(new Executor(delegate()
					{
						IEnumerable<DocumentNode> collection = ManageTrustWebViewController.TrustDataFunction(managedDataFunction, out trustChanged);
						affectedNodes.AddRange(collection);
					}));
					if (trustChanged)
					{
						// Pinned definitions are told of the change only when approval was
						// actually added.
						this.pinnedFunctionDefinitions.OnFunctionDefinitionApprovalChangedForCurrentUser(managedDataFunction.Identity, true);
					}
					this.NotifyForDataTableReload(affectedNodes);
				}
			}
		}

		/// <summary>
		/// The edit dialog is shown modally over the main form, and the script's approval is added
		/// only when it closes with OK.
		/// </summary>
		private static void ReviewScript(ManagedScriptDefinition managedScript, ScriptManager scriptManager)
		{
			using (ScriptEditDialog scriptEditDialog = new ScriptEditDialog(managedScript, scriptManager))
			{
				if (scriptEditDialog.ShowDialog(MainForm.Current) == DialogResult.OK)
				{
					ManageTrustWebViewController.TrustScript(managedScript);
				}
			}
		}

		/// <summary>
		/// Runs as a subtask of the current progress operation. The approval is removed only if the
		/// current user had approved the definition for the Web client, and only then is the node
		/// reported for reload.
		/// </summary>
		private void RevokeTrust(ManagedScriptDefinition managedScriptDefinition)
		{
			List<DocumentNode> list = new List<DocumentNode>();
			ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Forms.Properties.Resources.TrustDialog_RevokingScriptTrustProgressMessage, delegate()
			{
				ScriptDefinition scriptDefinition = managedScriptDefinition.ScriptDefinition;
				if (scriptDefinition.IsApprovedByCurrentUser(ClientType.Web))
				{
					managedScriptDefinition.ScriptDefinition = scriptDefinition.RemoveApprovalForCurrentUser();
					list.Add(managedScriptDefinition);
				}
			});
			this.NotifyForDataTableReload(list);
		}

		/// <summary>
		/// The revoked flag is set inside the subtask, so pinned definitions hear of the change,
		/// with false, only when an approval was really removed.
		/// </summary>
		private void RevokeTrust(IManagedScript managedDataFunction)
		{
			List<DocumentNode> list = new List<DocumentNode>();
			bool revoked = false;
			ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Forms.Properties.Resources.TrustDialog_RevokingScriptTrustProgressMessage, delegate()
			{
				if (managedDataFunction.Identity.IsApprovedByCurrentUser(ClientType.Web))
				{
					managedDataFunction.RemoveAdditionalApprovalForCurrentUser();
					list.AddRange(managedDataFunction.GetLocations());
					revoked = true;
				}
			});
			if (revoked)
			{
				this.pinnedFunctionDefinitions.OnFunctionDefinitionApprovalChangedForCurrentUser(managedDataFunction.Identity, false);
			}
			this.NotifyForDataTableReload(list);
		}

		/// <summary>
		/// Fills the caller's affectedNodes list. All changes run in one transaction under a single
		/// progress operation, and each item gets its own subtask.
		/// </summary>
		private void TrustUntrustedLegacyTrustEntities(Document document, List<DocumentNode> affectedNodes)
		{
			IImmutablePreferences immutablePreferences = document.RequireService<IImmutablePreferences>();
			List<IApprovedScriptTrustIdentity> approvedDataFunctions = new List<IApprovedScriptTrustIdentity>();
			this.ExecuteWithProgress(Elteno.Dxp.Forms.Properties.Resources.TrustDialog_TrustingScriptProgressMessage, delegate()
			{
				document.Transactions.ExecuteTransaction(new Executor(delegate()
				{
					foreach (IManagedScript managedDataFunction in document.GetDataFunctionScripts())
					{
						// Data functions whose identity ignores the trust check under the current
						// preferences are not touched.
						if (!managedDataFunction.Identity.IgnoreTrustCheck(immutablePreferences))
						{
							ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Forms.Properties.Resources.TrustDialog_TrustingScriptProgressMessage, delegate()
							{
								bool trustChanged;
								affectedNodes.AddRange(ManageTrustWebViewController.TrustDataFunction(managedDataFunction, out trustChanged));
								if (trustChanged)
								{
									approvedDataFunctions.Add(managedDataFunction.Identity);
								}
							});
						}
					}
					// Every managed script is passed to TrustScript, which leaves already approved
					// ones unchanged.
					foreach (ManagedScriptDefinition managedScript in document.ScriptManager.GetManagedScripts())
					{
						ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Forms.Properties.Resources.TrustDialog_TrustingScriptProgressMessage, delegate()
						{
							affectedNodes.AddRange(ManageTrustWebViewController.TrustScript(managedScript));
						});
					}
				}));
			});
			// Pinned definitions get a single batch update listing the data-function identities
			// whose trust changed; this call runs even if that list is empty.
			this.pinnedFunctionDefinitions.OnFunctionDefinitionApprovalChangedForCurrentUser(approvedDataFunctions, true);
		}

		/// <summary>
		/// The role comes from the message. Legacy scripts and data functions are trusted only for
		/// the Developer role, while unsigned entities are trusted for any role through the
		/// signature trust service. Reload notices cover only the nodes gathered on the legacy
		/// path.
		/// </summary>
		private void TrustUnknownTrustables(JsonBundle message)
		{
			Document document = this.analysisApplication.Document;
			if (document == null)
			{
				return;
			}
			AuthorRole authorRole = new AuthorRole(message.GetString("RoleIdentifier"));
			List<DocumentNode> list = new List<DocumentNode>();
			if (AuthorRole.Developer.Equals(authorRole))
			{
				this.TrustUntrustedLegacyTrustEntities(document, list);
			}
			SignatureTrustService signatureTrustService = document.RequireService<SignatureTrustService>();
			document.TrustUnsignedEntities(authorRole, signatureTrustService);
			this.NotifyForDataTableReload(list);
		}
	}
}
