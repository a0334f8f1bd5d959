/*
 * Wraps an installed driver's description and attribute map, and derives connect-function support
 * and the library path from that map.
 */
using Elteno.Dxp.Data.Adapters.Internals.Common;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal class Driver
	{
		const string ConnectFunctionsAttributeKey = "ConnectFunctions";
		const string DriverAttributeKey = "Driver";
		/// <summary>
		/// ConnectFunctions holds one character per function: position 0 is connect, 1 is driver
		/// connect and 2 is browse connect. Only an uppercase 'Y' counts, so "YYN" supports the
		/// first two. A missing key gives false, but a value shorter than the index asked for
		/// throws IndexOutOfRangeException.
		/// </summary>
		const int ConnectFunctionConnectIndex = 0;
		const int ConnectFunctionDriverConnectIndex = 1;
		const int ConnectFunctionBrowseConnectIndex = 2;

		public Driver(IReadOnlyDictionary<string, string> attributes, string description)
		{
			Attributes = attributes;
			Description = description;
		}

		internal string Description { get; }

		internal IReadOnlyDictionary<string, string> Attributes { get; }

		internal bool SupportsDriverConnect =>
			Attributes.ContainsKey(ConnectFunctionsAttributeKey) &&
			Attributes[ConnectFunctionsAttributeKey][ConnectFunctionDriverConnectIndex] == 'Y';

		internal bool SupportsConnect =>
			Attributes.ContainsKey(ConnectFunctionsAttributeKey) &&
							Attributes[ConnectFunctionsAttributeKey][ConnectFunctionConnectIndex] == 'Y';

		internal bool SupportsBrowseConnect =>
			Attributes.ContainsKey(ConnectFunctionsAttributeKey) &&
							Attributes[ConnectFunctionsAttributeKey][ConnectFunctionBrowseConnectIndex] == 'Y';

		internal string DriverDllPath => Attributes[DriverAttributeKey];
	}
}
