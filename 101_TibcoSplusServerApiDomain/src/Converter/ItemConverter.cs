/*
 * Lets converted item data be read either as a read-only list of Items or as a plain Array.
 */
using System;
using System.Collections.ObjectModel;

namespace Tibco.SplusServer.Api.Domain.Converter
{
	public interface ItemConverter
	{
	    ReadOnlyCollection<Item> Items { get; }

	    Array ToArray { get; }
	}
}
