using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Adapters.Internals;
using Elteno.Dxp.Data.Adapters.Sharepoint.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Sharepoint
{
	/// <summary>
	/// A serializable and immutable representation of a sharepoint site.
	/// </summary>
	[Serializable, PersistenceVersion(1, 0)]
	[ImmutableObject(true)]
	internal class SharepointSiteInfo
	{
		internal const string SiteXmlLocalName = "Site";
		private const string IdXmlLocalName = "Id";
		private const string DisplayNameXmlLocalName = "DisplayName";
		private const string WebUrlXmlLocalName = "WebUrl";

		private const string IsRootXmlLocalName = "IsRootSharepointSite";
		private const string ParentSiteDisplayNameXmlLocalName = "ParentSiteDisplayName";
		private const string RootSiteIdXmlLocalName = "RootSiteId";
		
		/// <summary>
		/// Creates a serializeable instance of a Sharepoint site, from the arguments provided.
		/// </summary>
		public SharepointSiteInfo(string id, string displayName, string webUrl, bool isRootSharepointSite, string rootSiteId, string parentSiteDisplayName)
		{
			this.Id = id;
			this.DisplayName = displayName;
			this.WebUrl = webUrl;
			this.IsRootSharepointSite = isRootSharepointSite;
			this.ParentSiteDisplayName = parentSiteDisplayName;
			this.RootSiteId = rootSiteId;
		}

		/// <summary>
		/// Creates a serializable copy of a Sharepoint site from an XmlElement.
		/// </summary>
		public SharepointSiteInfo(XmlElement siteElement)
		{
			// Missing elements fall back to empty strings or false.
			Id = siteElement.ReadElementString(IdXmlLocalName, string.Empty);
			DisplayName = siteElement.ReadElementString(DisplayNameXmlLocalName, string.Empty);
			// A missing WebUrl yields an empty string, which Uri rejects with an exception, so a
			// site without a URL cannot be read back.
			WebUrl = GetUrlIfValid(siteElement.ReadElementString(WebUrlXmlLocalName, string.Empty));
			// Parses "True"/"False" case-insensitively; any other text throws FormatException.
			this.IsRootSharepointSite = bool.Parse(siteElement.ReadElementString(IsRootXmlLocalName, bool.FalseString));
			this.ParentSiteDisplayName = siteElement.ReadElementString(ParentSiteDisplayNameXmlLocalName, string.Empty);
			this.RootSiteId = siteElement.ReadElementString(RootSiteIdXmlLocalName, string.Empty);
		}

		/// <summary>
		/// Gets the id uniquely identifying a Sharepoint site.
		/// </summary>
		public string Id { get; }

		/// <summary>
		/// Gets the Sharepoint site's display name.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Gets the url to the Sharepoint site.
		/// </summary>
		public string WebUrl { get; }

		/// <summary>
		/// Gets whether this is a root Sharepoint site.
		/// </summary>
		public bool IsRootSharepointSite { get; }

		/// <summary>
		/// Gets the parent site display name.
		/// </summary>
		public string ParentSiteDisplayName { get; }

		/// <summary> 
		/// Gets the root site Id.
		/// </summary>
		public string RootSiteId { get; }

        /// <summary>
        /// Gets a formatted string for displaying sharepoint site info.
        /// </summary>
        /// <example>https://site.example/ (Sharepoint site name)</example>
        public string FormattedDisplayString
        {
            // If both the name and the URL are blank, this returns the blank WebUrl.
            get
            {
                // format does not show an empty sharepoint site name or url but sharepoint site name and context name are not guaranteed/required
                
                if (string.IsNullOrWhiteSpace(this.DisplayName))
                {
                    return this.WebUrl;
                }

                if (string.IsNullOrWhiteSpace(this.WebUrl))
                {
                    return this.DisplayName;
                }

                return Localization.Format(Resources.SharepointSiteDisplayFormat, this.WebUrl, this.DisplayName);
            }
        }

		/// <summary>
		/// Writes the information necessary to recreate this instance to the given Xml writer.
		/// </summary>
		public void WriteToXml(XmlWriter writer)
		{
			// The element names written here must match those read by the XmlElement constructor,
			// or stored sites lose fields on reload.
			writer.WriteStartElement(SiteXmlLocalName);
			writer.WriteElementString(IdXmlLocalName, this.Id);
			writer.WriteElementString(DisplayNameXmlLocalName, this.DisplayName);
			writer.WriteElementString(WebUrlXmlLocalName, this.WebUrl);

			writer.WriteElementString(IsRootXmlLocalName, this.IsRootSharepointSite ? bool.TrueString : bool.FalseString);
			writer.WriteElementString(ParentSiteDisplayNameXmlLocalName, this.ParentSiteDisplayName);
			writer.WriteElementString(RootSiteIdXmlLocalName, this.RootSiteId);
			writer.WriteEndElement();
		}

		private static string GetUrlIfValid(string siteUrl)
		{
			var url = new Uri(siteUrl);
			// Only the https scheme is accepted; http or file URLs make deserialization fail.
			if (!Uri.UriSchemeHttps.Equals(url.Scheme, StringComparison.Ordinal))
			{
				throw new SerializationException($"The URL {siteUrl} is not a valid https URL");
			}

			return siteUrl;
		}
	}

}
