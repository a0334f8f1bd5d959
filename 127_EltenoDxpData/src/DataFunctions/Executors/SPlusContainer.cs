using System.Collections.Generic;
using System.Xml.Serialization;
using Tibco.SplusServer.Api.Domain;

namespace Elteno.Dxp.Data.DataFunctions.Executors
{
	/// <summary>
	/// A wrapper class for the Tibco.SplusServer.Api.Domain.List class that contains SplusObjects.
	/// This class contains type info used by the serializer.
	/// </summary>
	[XmlRoot("S-PLUS"), Elteno.Dxp.Internal.EltenoInternal]
	public sealed class SPlusContainer
	{
		/// <summary>
		/// Starts as an empty list; the setter may replace it with null during deserialization.
		/// </summary>
		private List childList;

		/// <summary>
		/// Default constructor, instantiates a SplusObject list instance.
		/// </summary>
		public SPlusContainer()
		{
			childList = new List();
		}

		/// <summary>
		/// The list of SplusObjects.
		/// </summary>
		[XmlElement("List")]
		public List List
		{
			get
			{
				return  childList;
			}
			set
			{
				childList = value;
			}
		}
	}
}
