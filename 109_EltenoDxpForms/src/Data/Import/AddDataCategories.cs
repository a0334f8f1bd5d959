/*
 * Provides the localized category names that group add-data entries, a comparer that orders those
 * names by a fixed list, and a test for which names act as subheaders. Both the order array and
 * the subheader set hold strings read from the resource properties once, when the static fields
 * are initialized, so later reads of those properties do not change them.
 */
using System.Collections.Generic;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Import
{
	internal static class AddDataCategories
	{
		/// <summary>
		/// Categories rank by their index in this array. LibraryGeocodingHierarchy is not listed,
		/// so its place depends on how OrderedListComparer treats unlisted items.
		/// </summary>
		static readonly string[] sortOrder = new[] { General, Connector, UnavailableConnector, FromAnalysis, Other, LibraryConnector, LibraryDataFile, InformationLink, LibraryConnectionDataSource, RecentlyUsed };
		static readonly ISet<string> subheaders = new HashSet<string> { UnavailableConnector };

		public static IComparer<string> CategoryComparer
		{
			// Each read builds a new comparer, and every such comparer shares this one order
			// array.
			get { return new OrderedListComparer<string>(sortOrder); }
		}

		public static string General
		{
			get { return Resources.AddDataCategories_General; }
		}

		public static string Other
		{
			get { return Resources.AddDataCategories_Other; }
		}

		public static string FromAnalysis
		{
			get { return Resources.AddDataCategories_FromAnalysis; }
		}

		public static string LibraryConnector
		{
			get { return Resources.AddDataCategory_LibraryConnector; }
		}

		public static string LibraryDataFile
		{
			get { return Resources.AddDataCategory_LibraryDataFile; }
		}

		public static string InformationLink
		{
			get { return Resources.AddDataCategory_InformationLink; }
		}

		public static string LibraryConnectionDataSource
		{
			get { return Resources.AddDataCategory_ConnectionDataSource; }
		}

		public static string RecentlyUsed
		{
			get { return Resources.AddDataCategories_RecentlyUsed; }
		}
		
		public static string Connector
		{
			get { return Resources.AddDataCategories_Connector; }
		}

		public static string UnavailableConnector
		{
			get { return Resources.AddDataCategories_UnavailableConnector; }
		}

		public static string LibraryGeocodingHierarchy
		{
			get { return Resources.AddDataCategory_LibraryGeocodingHierarchy; }
		}

		public static bool IsSubheader(string category)
		{
			return subheaders.Contains(category);
		}
	}
}
