/*
 * Wraps a job's numeric id, which is serialized as XML text. Two JobIds are equal when their Value
 * fields are equal.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	/// <summary>
	/// Id of an S-PLUS job.
	/// </summary>
	public class JobId
	{
		[XmlText]
		public long Value { get; set; }

		public JobId()
			: base()
		{
		}

		public JobId(String value)
		{
			// Parses using the invariant culture; text that is not a number, or is outside the
			// long range, makes Int64.Parse throw.
			Value = Int64.Parse(value, CultureInfo.InvariantCulture);
		}

		public override bool Equals(Object obj)
		{
			JobId other = obj as JobId;

			return ((other != null) && (other.Value == Value));
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}
	}
}
