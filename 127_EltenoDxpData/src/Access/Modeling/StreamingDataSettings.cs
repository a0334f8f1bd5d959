/*
 * Immutable set of streaming data options: sharing, throttling, user-dependent data, a throttle
 * interval in milliseconds and jittering of throttled updates. It is stored as a
 * StreamingDataSettings XML element with all five attributes always written. Reading falls back to
 * the defaults, all flags true and 1000 ms, for any missing attribute. Binary serialization embeds
 * the same XML text under the "XML" key and parses it back through PopulateFromXml.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	[Serializable]
	[ImmutableObject(true)]
	internal sealed class StreamingDataSettings : XmlSerializableObject, ISerializable
	{
		public const string XmlLocalName = "StreamingDataSettings";
		/// <summary>
		/// Preset with sharing and throttling off, user-dependent data and jitter on, and the 1000
		/// ms default interval. DefaultThrottleMilliseconds is a const, so it already has its value
		/// here even though it is declared below.
		/// </summary>
		public static readonly StreamingDataSettings SharingAndThrottlingDisabled = new(false, false, true, DefaultThrottleMilliseconds, true);
		public const int DefaultThrottleMilliseconds = 1000;

		/// <summary>
		/// Fallbacks shared by the parameterless constructor and by PopulateFromXml, so a bare
		/// element reads back equal to new StreamingDataSettings().
		/// </summary>
		private const bool DefaultIsSharingEnabled = true;
		private const bool DefaultIsThrottlingEnabled = true;
		private const bool DefaultIsDataUserDependent = true;
		private const bool DefaultJitterThrottledUpdates = true;

		private readonly bool isSharingEnabled;
		private readonly bool isThrottlingEnabled;
		private readonly bool isDataUserDependent;
		private readonly int throttleMilliseconds;
		private readonly bool jitterUpdates;

		public StreamingDataSettings()
			: this(DefaultIsSharingEnabled, DefaultIsThrottlingEnabled, DefaultIsDataUserDependent, DefaultThrottleMilliseconds, DefaultJitterThrottledUpdates)
		{
		}

		/// <summary>
		/// No range check is made on throttleMilliseconds; zero or negative values are stored as
		/// given.
		/// </summary>
		public StreamingDataSettings(bool isSharingEnabled, bool isThrottlingEnabled, bool isDataUserDependent, int throttleMilliseconds, bool jitterUpdates)
		{
			this.isSharingEnabled = isSharingEnabled;
			this.isThrottlingEnabled = isThrottlingEnabled;
			this.isDataUserDependent = isDataUserDependent;
			this.throttleMilliseconds = throttleMilliseconds;
			this.jitterUpdates = jitterUpdates;
		}

		public StreamingDataSettings(XmlElement element)
		{
			PopulateFromXml(element, out this.isSharingEnabled, out this.isThrottlingEnabled, out this.isDataUserDependent, out this.throttleMilliseconds, out this.jitterUpdates);
		}

		private StreamingDataSettings(SerializationInfo info, StreamingContext context)
		{
			PopulateFromXml(ReadXmlFromString(info.GetString("XML")).SelectRequiredElement(XmlLocalName), out this.isSharingEnabled, out this.isThrottlingEnabled, out this.isDataUserDependent, out this.throttleMilliseconds, out this.jitterUpdates);
		}

		public bool IsSharingEnabled
		{
			get { return this.isSharingEnabled; }
		}

		public bool IsThrottlingEnabled
		{
			get { return this.isThrottlingEnabled; }
		}

		public bool IsDataUserDependent
		{
			get { return this.isDataUserDependent; }
		}

		public int ThrottleMilliseconds
		{
			get { return this.throttleMilliseconds; }
		}

		public bool JitterUpdates
		{
			get { return this.jitterUpdates; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("XML", WriteToXmlString());
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			// Every attribute is written even when it equals its default. XmlConvert writes the
			// flags as "true" or "false" and the interval as invariant-culture digits.
			writer.WriteAttributeString("IsSharingEnabled", XmlConvert.ToString(IsSharingEnabled));
			writer.WriteAttributeString("IsThrottlingEnabled", XmlConvert.ToString(IsThrottlingEnabled));
			// The attribute name UserDependentData differs from the property name, and
			// PopulateFromXml must keep reading the same name.
			writer.WriteAttributeString("UserDependentData", XmlConvert.ToString(IsDataUserDependent));
			writer.WriteAttributeString("ThrottleMilliseconds", XmlConvert.ToString(ThrottleMilliseconds));
			writer.WriteAttributeString("JitterUpdates", XmlConvert.ToString(JitterUpdates));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Example: an element with only ThrottleMilliseconds="250" yields sharing, throttling,
		/// user-dependent data and jitter all true, with a 250 ms interval.
		/// </summary>
		private static void PopulateFromXml(XmlElement element, out bool isSharingEnabled, out bool isThrottlingEnabled, out bool isDataUserDependent, out int throttleMilliseconds, out bool jitterUpdates)
		{
			isSharingEnabled = element.ReadAttribute("IsSharingEnabled", DefaultIsSharingEnabled);
			isThrottlingEnabled = element.ReadAttribute("IsThrottlingEnabled", DefaultIsThrottlingEnabled);
			isDataUserDependent = element.ReadAttribute("UserDependentData", DefaultIsDataUserDependent);
			throttleMilliseconds = element.ReadAttribute("ThrottleMilliseconds", DefaultThrottleMilliseconds);
			jitterUpdates = element.ReadAttribute("JitterUpdates", DefaultJitterThrottledUpdates);

		}
	}
}
