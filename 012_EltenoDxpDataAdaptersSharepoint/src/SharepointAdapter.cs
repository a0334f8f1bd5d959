/*
 * Describes a set of SharePoint sites as a data adapter, built either from a username and site
 * list or from a stored XML element whose Sites child holds one element per site. WriteToXmlCore
 * writes the same Sites wrapper back, so reading and writing round-trip through
 * SharepointSiteInfo's own XML form. Authentication is token based: the adapter says it uses
 * credentials, gets token settings from the execution context's services, and hands the credential
 * token to each connection it opens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.Common;
using Elteno.Dxp.Data.Adapters.Sharepoint.Properties;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Sharepoint;

[ImmutableObject(true)]
internal sealed class SharepointAdapter : DataAdapter
{
    /// <summary>
    /// This name is used for the XML element that is read, the XML element that is written, and the
    /// connection-info key, so changing it changes all three at once.
    /// </summary>
    private const string SitesXmlLocalName = "Sites";

    public SharepointAdapter(string username, IReadOnlyCollection<SharepointSiteInfo> sites) : base()
    {
        Username = username;
        SharepointSites = sites;
        Capabilities = new SharepointCapabilities();
    }

    public SharepointAdapter(XmlElement adapterElement)
    {
        List<SharepointSiteInfo> tempSiteList = new List<SharepointSiteInfo>();

        // Each child of the required Sites element becomes one SharepointSiteInfo, kept in
        // document order.
        foreach (XmlElement siteElement in adapterElement!.SelectRequiredElement(SitesXmlLocalName))
        {
            tempSiteList.Add(new SharepointSiteInfo(siteElement));
        }

        SharepointSites = tempSiteList;

        Capabilities = new SharepointCapabilities();
    }

    public string Username { get; }

    public IReadOnlyCollection<SharepointSiteInfo> SharepointSites { get; }

    protected override bool UsesCredentialsCore => true;

    protected override DataAdapterTypeIdentifier TypeIdentifierCore => SharepointAdapterFactory.TypeIdSingleton;

    protected override DataSourceInfo ConnectionInfoCore
    {
        get
        {
            // Sorting the URLs with the invariant culture makes the value independent of site
            // order: sites with URLs "b" and "a" give "a\nb". The second argument lists the Sites
            // key.
            return new DataSourceInfo(
                new Dictionary<string, string>
                {
                    [SitesXmlLocalName] =
                        string.Join("\n",
                            this.SharepointSites.Select(s => s.WebUrl).OrderBy(s => s, StringComparer.InvariantCulture)),
                },
                [SitesXmlLocalName]
            );
        }
    }

    protected override AdapterDisplayInfo AdapterDisplayInfoCore
    {
        get
        {
            List<LocalizedKeyValuePair> pairs = new List<LocalizedKeyValuePair>();
            // Each site adds up to two pairs, and blank names or URLs are skipped. A site with an
            // empty name but a URL adds one pair.
            foreach (var site in this.SharepointSites)
            {
                if (!string.IsNullOrWhiteSpace(site.DisplayName))
                {
                    pairs.Add(new LocalizedKeyValuePair(Resources.SharepointSiteDisplayName,
                        site.DisplayName));
                }

                if (!string.IsNullOrWhiteSpace(site.WebUrl))
                {
                    pairs.Add(new LocalizedKeyValuePair(Resources.SharepointSiteWebUrl,
                        site.WebUrl));
                }
            }

            return new AdapterDisplayInfo(pairs);
        }
    }

    protected override DataAdapterAuthenticationMethod AuthenticationMethodCore
    {
        get
        {
            // The label is passed as a delegate, so the localized resource is read only when the
            // label is needed.
            return DataAdapterAuthenticationMethods.Token("MicrosoftAuthentication",
                () => Resources.MicrosoftAuthentication);
        }
    }

    /// <summary>
    /// Returns name of the user, based on the id_token private claim.
    /// </summary>
    /// <param name="adapterToken"></param>
    internal static string GetUserNameFromIdToken(AdapterToken adapterToken)
    {
        // The id_token value is a JWT. ReadJwtToken parses it without validating it. When the
        // token is null the result is an empty string, and when it has no preferred_username
        // claim, First throws InvalidOperationException.
        var idToken = adapterToken.Attributes["id_token"];
        string userName = string.Empty;
        if (idToken != null)
            userName = new JwtSecurityTokenHandler().ReadJwtToken(idToken).Claims.First(c => c.Type == "preferred_username").Value;

        return userName;
    }

    protected override DataAdapterMethodError TestDatabaseCredentialsCore(AdapterCredentialsValue credentials)
    {
        // Returning null reports no error; the credentials are not checked here.
        return null;
    }

    protected override TokenSettingsProvider GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext)
    {
        return executionContext.RequireService<SharepointTokenSettingsProvider>();
    }

    protected override void WriteToXmlCore(XmlWriter writer)
    {
        // The site elements are wrapped in a Sites element, which is the shape the XmlElement
        // constructor reads back.
        writer.WriteStartElement(SitesXmlLocalName);
        foreach (var site in this.SharepointSites)
        {
            site.WriteToXml(writer);
        }
        writer.WriteEndElement();
    }

    protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext,
        AdapterCredentialsValue credentials)
    {
        // Only the token is taken from the credentials; the connection gets this adapter and the
        // context for everything else.
        return new SharepointAdapterConnection(this, executionContext, credentials.Token);
    }

    protected override bool HasCustomCredentialsPromptModelCore()
    {
        return true;
    }

    protected override AdapterCredentialsPromptModelBase CreateCredentialsPromptModelCore(
        IDataAdapterExecutionContext executionContext, CredentialsPromptOptions options)
    {
        // The settings are computed synchronously with no cancellation, and the null-forgiving
        // operator assumes the service is registered.
        var settings = executionContext.GetService<ITokenAuthenticationSettingsService>()!
            .ComputeSettings(this, executionContext, CancellationToken.None);

        return new SharepointCredentialsPromptModel(executionContext, this, settings, options);
    }
}
