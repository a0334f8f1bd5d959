/*
 * Admin result that carries package entries, serialized as an entries element with one entry child
 * per item. The error constructor passes a message and a response code to AdminResult and leaves
 * Entries null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain.Packages
{
	public class PackageRepositoryEntryList : AdminResult
	{
		[XmlArray("entries"), XmlArrayItem("entry")]
		public List<PackageRepositoryEntry> Entries { get; set; }

		public PackageRepositoryEntryList(String errorMessage, ResponseCode responseCode)
			: base(errorMessage, responseCode)
		{
		}

		public PackageRepositoryEntryList(List<PackageRepositoryEntry> entries)
		{
			Entries = entries;
		}
		public PackageRepositoryEntryList()
		{

		}

	}
}
