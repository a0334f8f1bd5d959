/*
 * Builds the outer trust review dialog for a signed mod or external action. Create picks the
 * concrete subclass from the entity's runtime type, and each subclass supplies a child panel,
 * texts, sizes, license function and help id. InitializeCore combines license state, the entity's
 * trust info and the verified signer name into one settings object for the client initializer.
 * InvokeModifyCore answers client actions by adding entity or author trust and closing, by
 * closing, or by relaying page bus messages.
 */
using System;
using System.Drawing;
using System.Text;
using System.Web;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using static Elteno.Dxp.Application.Extension.CustomLicense;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Mods;

namespace Elteno.Dxp.Web
{
	internal abstract class ReviewTrustWebView : NonDocumentWebView
	{
		protected ReviewTrustWebView(IServiceProvider analysisApplication)
			: base(analysisApplication)
		{
		}

		public abstract string TitleText { get; }

		public abstract Size PreferredDialogSize { get; }

		public abstract Size MinimumDialogSize { get; }


		/// <summary>
		/// Raised by Close after the client has been told to close.
		/// </summary>
		public event EventHandler OnClose;

		/// <summary>
		/// The client close script is sent before the event, so handlers run after the close
		/// request is queued.
		/// </summary>
		protected void Close()
		{
			this.Update("Elteno.Application.ReviewTrust.close();");
			OnClose?.Invoke(this, new EventArgs()); 
		}

		/// <summary>
		/// Create a review trust WebView for a <see cref="ModDefinition"/> or a <see cref="SignedExternalAction"/>.
		/// </summary>
		public static ReviewTrustWebView Create(AnalysisApplication analysisApplication, bool wrapInForm, ISignedEntity signedEntity) 
		{
			// ModDefinition is tested first; any other type, or null, reaches the exception.
			if (signedEntity is ModDefinition modDefinition)
			{
				return new ReviewModTrustWebView(analysisApplication, wrapInForm, modDefinition);
			}
			if (signedEntity is SignedExternalAction signedExternalAction)
			{
				return new ReviewExternalActionTrustWebView(analysisApplication, wrapInForm, signedExternalAction);
			}
			throw new InvalidOperationException("Fail to create review trust web view");
		}

		/// <summary>
		/// Sends every initialization script from GetInitializationScripts to the client in one
		/// update.
		/// </summary>
		internal void Init()
		{
			this.Update(GetInitializationScripts());
		}
	}

	internal abstract class ReviewTrustWebView<TSignedEntity> : ReviewTrustWebView
		where TSignedEntity : ISignedEntity
	{
		private readonly TSignedEntity signedEntity;
		/// <summary>
		/// Its id goes into the settings as childId, so the client knows which panel to host.
		/// </summary>
		private readonly NonDocumentWebView childWebView;
		private readonly LicenseManager licenseManager;
		private readonly SignatureTrustService trustService;
		private readonly WebViewRegistry webViewRegistry;
		private readonly bool wrapInForm;

		protected ReviewTrustWebView(AnalysisApplication analysisApplication, bool wrapInForm ,TSignedEntity signedEntity, NonDocumentWebView childWebView)
			: base(analysisApplication)
		{
			this.signedEntity = signedEntity;
			this.wrapInForm = wrapInForm;

        	this.childWebView = childWebView;
			this.AddChild(childWebView);

			// All three services are resolved once at construction from the application passed in.
			this.trustService = analysisApplication.RequireService<SignatureTrustService>();
			this.webViewRegistry = analysisApplication.RequireService<WebViewRegistry>();
			this.licenseManager = analysisApplication.RequireService<LicenseManager>();
		}

		public TSignedEntity SignedEntity => this.signedEntity;

		protected SignatureTrustService TrustService => this.trustService;

		protected abstract string CheckboxText { get; }

		protected abstract LicensedFunction LicensedFunction { get; }

		protected abstract string UserHasNoLicenseText { get; }

		abstract protected string AuthorCouldNotBeTrustedMessage { get; }

		abstract protected string HelpId { get; }

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			var toggleTrustEnabled = licenseManager.IsEnabled(LicensedFunction);
			var trustInfo = this.SignedEntity.SignatureInfo.GetEntityTrustInfo(this.TrustService);

			// The trust button is enabled only when both hold: licensed but not toggleable, or
			// toggleable but unlicensed, both leave it disabled.
			var shouldEnableTrustButton = toggleTrustEnabled && trustInfo.CanToggleTrust;
			string entityMessage = trustInfo.ReviewEntityHeaderText;
			// Unlicensed users see the no-license text in place of the tooltip from the trust
			// info.
			string trustButtonTooltipText = toggleTrustEnabled ? trustInfo.ReviewEntityTrustButtonTooltip : UserHasNoLicenseText;

			var signerInfo = this.SignedEntity.SignatureInfo.VerifySignature(this.TrustService);
			// CheckboxText is a format string whose {0} takes the signer's display name. It is
			// null when the signer info, display info or name is missing.
			string checkboxText =
				signerInfo.SignerInfo?.DisplayInfo?.DisplayName != null
					? string.Format(CheckboxText, signerInfo.SignerInfo.DisplayInfo.DisplayName)
					: null;


			var setting = new ISettings(
				canToggleTrust: shouldEnableTrustButton,
				titleText: TitleText,
				headerText: entityMessage,
				checkboxText: checkboxText,
				trustButtonTooltip: trustButtonTooltipText,
				authorCouldNotBeTrustedMessage: AuthorCouldNotBeTrustedMessage,
				wrapInForm: wrapInForm,
				width: PreferredDialogSize.Width,
				height: PreferredDialogSize.Height,
				minimumWidth: MinimumDialogSize.Width,
				minimumHeight: MinimumDialogSize.Height,
				childId: childWebView.Id,
				helpId: HelpId
			);

			// The settings JSON is inserted unquoted as an object literal after the quoted view
			// id.
			scriptBuilder.AppendFormat("Elteno.Application.ReviewTrust.initialize('{0}', {1});", Id, setting.ToJson());
		}

		protected override void  InvokeModifyCore(string method, string args)
		{
			if (method == "AddEntityTrust")
			{
				// There is no catch here, so if adding entity trust throws, Close is skipped and
				// the dialog stays open.
				this.signedEntity.SignatureInfo.AddEntityTrust(this.TrustService);
				Close();
			}
			else if (method == "AddAuthorTrust")
			{
				try
				{
					// Close runs only if trust was added. On a UserTrustException the dialog stays
					// open and the client is told that trusting the author failed.
					this.signedEntity.SignatureInfo.AddAuthorTrust(this.TrustService);
					Close();
				}
				catch (Framework.ScriptTrust.UserTrustService.UserTrustException)
				{
					// Unable to trust Author
					this.Update("Elteno.Application.ReviewTrust.trustAuthorFailed();");
				}
			}
			else if (method == "Close")
			{
				Close();
			}
			else if (method == "PageBusMessage")
			{
				// Topics that fail to parse to null are ignored.
				var pageBusTopic = PageBusTopic.FromJson(args);
				if (pageBusTopic == null)
					return;

				// Relays only when a controller is registered under this view's id; the topic's
				// Message is parsed as JSON first.
				if (this.webViewRegistry.TryGetController(this.Id, out var webViewController))
				{
					webViewController.ProxyTopicPublished(pageBusTopic, JsonBundle.Deserialize(pageBusTopic.Message));
				}
			}
		}

		protected override string GetContentCore()
		{
			// Returns no content for the dialog; its content comes from the initialization
			// scripts.
			return null;
		}
	}
}
