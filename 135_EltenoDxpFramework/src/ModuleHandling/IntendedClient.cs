using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ModuleHandling
{
	/// <summary>
	/// Represents the client/program for which the module element is intended.
	/// </summary>
	internal class IntendedClient
	{
		private readonly string client;
		private readonly string displayString;
		/// <summary>
		/// Names of other clients this one covers; Includes accepts them as well as this client's
		/// own name. Null or empty means only an exact match counts.
		/// </summary>
		private readonly string[] subClient;

		/// <summary>
		/// Instances are created only by the static fields below, so the set of clients is fixed
		/// and Parse hands back shared instances.
		/// </summary>
		private IntendedClient(string platform, string displayString, params string[] subPlatforms)
		{
			client = platform;
			this.displayString = displayString;
			subClient = subPlatforms;
		}

		
		/// <summary>
		/// Returns the core, forms and web intended clients.
		/// </summary>
		/// <returns></returns>
		public static IEnumerable<IntendedClient> GetClients()
		{
			// Only these three are yielded; Worker and the server-side and service entries are
			// left out.
			yield return IntendedClient.Core;
			yield return IntendedClient.Forms;
			yield return IntendedClient.Web;
		}

		/// <summary>
		/// Parses a string and returns the corresponding IntendedClient. Throws an ArgumentException
		/// if the platform is unknown.
		/// </summary>
		/// <param name="client">Client string to parse</param>
		/// <returns>An IntendedClient</returns>
		public static IntendedClient Parse(string client)
		{
			// Matching ignores case, so "web", "Web" and "WEB" all give Web. A null argument
			// throws NullReferenceException from ToUpperInvariant rather than ArgumentException.
			switch (client.ToUpperInvariant())
			{
				// "PROFESSIONAL" is an alias for Forms, so both spellings give the same instance
				// and ToString gives "Forms".
				case "PROFESSIONAL":
				case "FORMS":
					return Forms;
				case "WEB":
					return Web;
				// "ANY" is an alias for Core; the result's ToString gives "Core", not "ANY".
				case "ANY":
				case "CORE":
					return Core;
				case "WORKER":
					return Worker;
				case "NODEMANAGER":
					return NodeManager;
				case "ELTENOSERVER":
					return EltenoServer;
				case "PYTHONSERVICE":
					return PythonService;
				case "INFORMATIONSERVICES":
					return InformationServices;
				case "TERRSERVICE":
					return Terrservice;
				case "RSERVICE":
					return RService;
				case "STATISTICA":
					return Statistica;
				// Unlike IntendedPlatform.Parse, an unknown name throws here instead of building a
				// new instance.
				default:
					throw new ArgumentException("Unknown value for IntendedClient: " + client);
			}
		}

		/// <summary>
		/// The string used to describe that the IntendedClient is included in a package used by the client
		/// </summary>
		public string DisplayString => displayString;

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString()
		{
			return client;
		}
		/// <summary>
		/// Returns whether if intedClient is a dotnet client and thus uses .dxp packages or not. If it is
		/// false it will instead have a artifact nuget package.
		/// </summary>
		public bool IsDotnetPackage => client == "Core" || client == "Forms" || client == "Web" || client == "Worker";

		/// <summary>
		/// Gets a value indicating whether this instance equals the specified other instance.
		/// </summary>
		/// <param name="other">The other instance.</param>
		/// <returns></returns>
		protected bool Equals(IntendedClient other)
		{
			// Equality uses only the client name, ignoring case; the display string and
			// sub-clients are not compared.
			return string.Equals(client, other.client, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="T:System.Object"/> is equal to the current
		///   <see cref="T:System.Object"/>; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object? obj)
		{
			if (ReferenceEquals(null, obj))
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// Only the exact same runtime type counts as equal; a derived type never does.
			if (obj.GetType() != GetType())
			{
				return false;
			}
			return Equals((IntendedClient)obj);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			return (client != null) ? client.GetHashCode() : 0;
		}

		/// <summary>
		/// Compares the called instance with the specified IntendedClient to see if it is included in the called instance.
		/// </summary>
		/// <param name="intendedClient">The other instance.</param>
		/// <returns>true if the specified instance is included.</returns>
		public bool Includes(IntendedClient intendedClient)
		{
			// Inclusion goes one way only. Forms includes Core, but Core does not include Forms.
			// Worker includes Core and Web, but Web does not include Worker.
			if (Equals(intendedClient)) return true;
			if (subClient != null)
			{
				foreach (string subIC in subClient)
				{
					// Sub-client names are matched against the other client's name, not against
					// that client's own sub-clients. So Worker includes Web, but does not include
					// what Web includes beyond the names listed on Worker.
					if (string.Equals(subIC, intendedClient.client, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Same rule as Includes(IntendedClient), but it compares against the module's client
		/// string directly, without parsing it. A name Parse would reject simply fails to match
		/// here instead of throwing.
		/// </summary>
		internal bool Includes(ServerModule module)
		{
			// The module's name is compared as written, so aliases such as "ANY" or "PROFESSIONAL"
			// do not match Core or Forms here.
			if (string.Equals(client, module.IntendedClient, StringComparison.OrdinalIgnoreCase)) return true;
			if (subClient != null)
			{
				foreach (string subIC in subClient)
				{
					if (string.Equals(subIC, module.IntendedClient, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Represents the core industry (any client).
		/// </summary>
		public static IntendedClient Core = new(platform: "Core", displayString: "Elteno Any Client");

		/// <summary>
		/// Represents the Professional industry.
		/// </summary>
		public static IntendedClient Forms = new(platform: "Forms", displayString: "Elteno Installed Client", subPlatforms: "Core");

		/// <summary>
		/// Represents the Web industry.
		/// </summary>
		public static IntendedClient Web = new(platform: "Web", displayString: "Elteno Web Client", subPlatforms: "Core");

		/// <summary>
		/// Represents the Worker industry.
		/// </summary>
		public static IntendedClient Worker = new(platform: "Worker", displayString: "Elteno Worker", subPlatforms: new string[] { "Core", "Web" });

		/// <summary>
		/// Represents the Node Manager industry.
		/// </summary>
		public static IntendedClient NodeManager = new(platform: "NodeManager", displayString: "Elteno Node Manager");

		/// <summary>
		/// Represents the Elteno Server.
		/// </summary>
		public static IntendedClient EltenoServer = new(platform: "EltenoServer", displayString: "Elteno Server");

		/// <summary>
		/// Represents the Python Service.
		/// </summary>
		public static IntendedClient PythonService = new(platform: "PythonService", displayString: "Python Service");

		/// <summary>
		/// Represents the Information Services.
		/// </summary>
		public static IntendedClient InformationServices = new(platform: "InformationServices", displayString: "Information Services");

		/// <summary>
		/// Represents the Daldatro Service.
		/// </summary>
		public static IntendedClient Terrservice = new(platform: "Terrservice", displayString: "Daldatro Service");

		/// <summary>
		/// Represents the RService industry.
		/// </summary>
		public static IntendedClient RService = new(platform: "RService", displayString: "R Service");

		/// <summary>
		/// Represents the Statistica industry.
		/// </summary>
		public static IntendedClient Statistica = new(platform: "Statistica", displayString: "Statistica");
	}
}
