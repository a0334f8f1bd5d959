/*
 * Result whose Jobs list is serialized as SplusDataResult elements under the SplusJobs root.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	[XmlRoot("SplusJobs")]
	public class SplusJobs : AbstractSplusResult
	{

		[XmlElement("SplusDataResult")]
		public List<SplusDataResult> Jobs { get; set; }
	}
}
