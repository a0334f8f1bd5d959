/*
 * Downloads an RSS feed over HTTP, checks it against an XSD schema and turns it into a channel
 * with a title, a description, an optional page link and sorted items. Open gets the response,
 * takes the text encoding from its Content-Type and hands the body to Read, which validates and
 * deserializes it. Create then checks the version and pulls out the fields with GetProperty before
 * calling the private constructor.
 */
namespace Elteno.Dxp.Framework.Rss;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml.Schema;
using Internal.Utilities;
using Services.Http;

/// <summary>
/// Represents a RSS channel
/// </summary>
internal sealed class RssChannel
{
	private readonly string title;
	private readonly string description;
	/// <summary>
	/// The constructor sorts this list in place, so Items follows RssItem's own ordering rather
	/// than the order of the document.
	/// </summary>
	private readonly List<RssItem> items;
	/// <summary>
	/// Null when the feed has no link element, an empty one, or one that new Uri cannot parse as an
	/// absolute URI.
	/// </summary>
	private readonly Uri? link;
	private readonly Uri sourceLink;

	/// <summary>
	/// Gets the title of the channel
	/// </summary>
	public string Title => this.title;

	/// <summary>
	/// Gets the description for the channel
	/// </summary>
	public string Description => this.description;

	/// <summary>
	/// Gets a read-only collection of the items in the channel
	/// </summary>
	public ReadOnlyCollection<RssItem> Items => this.items.AsReadOnly();

	/// <summary>
	/// Gets the <see cref="Uri"/> for the webpage mapped to this channel
	/// </summary>
	public Uri? Link => this.link;

	/// <summary>
	/// Gets the <see cref="Uri"/> for the RSS feed itself
	/// </summary>
	public Uri SourceLink => this.sourceLink;

	private RssChannel(string title, string description, Uri sourceLink, Uri? link, List<RssItem> items)
	{
		Robustness.ValidateArgumentNotNull("title", title);
		Robustness.ValidateArgumentNotNull("description", description);
		Robustness.ValidateArgumentNotNull("items", items);
		Robustness.ValidateArgumentNotNull("sourceLink", sourceLink);

		this.title = title;
		this.description = description;
		this.sourceLink = sourceLink;
		this.link = link;
		this.items = items;
		this.items.Sort();
	}

	/// <summary>
	/// Opens a RSS feed
	/// </summary>
	/// <param name="url">The feed URL</param>
	/// <returns>A RSS feed</returns>
	public static RssChannel Open(Uri url)
	{
		Robustness.ValidateArgumentNotNull("url", url);

		using (var response = EltenoHttpClient.ExecuteNonEltenoServerRequestWithoutRetry(
			       () => EltenoHttpRequest.CreateWithEltenoServerCertificate(url)))
		{
			// The text is decoded with this encoding by the StreamReader in Read before the XML
			// parser sees it.
			var encoding = XmlHelper.ParseContentEncoding(response.ContentType);
			using (var destStream = response.GetBodyAsStreamNotNull())
			{
				var rss = Read(destStream, encoding);
				return Create(url, rss);
			}
		}
	}

	private static Xml.Rss Read(Stream stream, Encoding encoding)
	{
		Robustness.ValidateArgumentNotNull("stream", stream);
		Robustness.ValidateArgumentNotNull("encoding", encoding);


		try
		{ 
			using (TextReader tr = new StreamReader(stream, encoding))
			{
				return XmlHelper.ValidateAndDeserialize<Xml.Rss>(
					tr, XmlSchemaAssemblyPath, Array.Empty<string>());
			}
		}
		catch (XmlSchemaException e)
		{
			throw new InvalidOperationException(Localization.Format("The Rss file is not valid against the RSS 2.0 schema."), e);
		}
	}

	private static RssChannel Create(Uri url, Xml.Rss rss)
	{
		// Versions 2.0 and later pass; an older feed such as 0.91 is rejected.
		if (rss.version < 2)
			throw new InvalidOperationException("Only versions 2.0 and greater are supported.");

		var title = GetProperty<string>(rss.channel!, Xml.ItemsChoiceType.title);
		var description = GetProperty<string>(rss.channel!, Xml.ItemsChoiceType.description);
		var items = new List<RssItem>();
		if (rss.channel!.item != null)
		{
			for (var i = 0; i < rss.channel.item.Length; i++)
			{
				// Each item keeps its position in the feed, so the third item gets index 2, before
				// the constructor sorts the list.
				items.Add(new RssItem(rss.channel.item[i], i));
			}
		}

		Uri? link = null;
		var linkString = GetProperty<string>(rss.channel, Xml.ItemsChoiceType.link);
		if (!string.IsNullOrEmpty(linkString))
		{
			// A malformed link does not fail the whole feed; link stays null.
			try
			{
				link = new Uri(linkString!);
			}
			catch (UriFormatException)
			{
			}
		}

		return new RssChannel(title, description, url, link, items);
	}

	private static T? GetProperty<T>(Xml.RssChannel channel, Xml.ItemsChoiceType propertyName)
	{
		// The deserialized channel keeps its child elements in two parallel arrays.
		// ItemsElementName tags each entry of Items with its element kind, so the index found here
		// selects the matching value, and only the first match is used.
		var index = Array.IndexOf(channel.ItemsElementName, propertyName);
		if (index >= 0)
		{
            return (T) channel.Items![index];
        }

		return default;
	}

	private static readonly string XmlSchemaAssemblyPath = typeof(Xml.Rss).FullName + ".xsd";
}
