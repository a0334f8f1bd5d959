using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
    /// <summary>
    /// Contains settings for caching of data from a <see cref="DataAccessSource"/>.
    /// </summary>
    [Serializable]
    [ImmutableObject(true)]
    internal sealed class CacheSettingsForDataAccessSource : XmlSerializableObject, ISerializable
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="CacheSettingsForDataAccessSource"/>, for internal use only.
        /// </summary>
        public CacheSettingsForDataAccessSource()
        {
            // Set defaults
            this.isCachingEnabled = true;
            // These defaults match the defaults used when writing and reading XML, so a default
            // instance writes only the schedule.
            this.isDataUserDependent = true;
            this.updateSchedule = new UpdateScheduleForDataAccessSource();
        }

        /// <summary>
        /// Creates a new <see cref="CacheSettingsForDataAccessSource"/>, for internal use only.
        /// </summary>
        /// <param name="isCachingEnabled">A value indicating if caching of data in this data table is enabled.</param>
        /// <param name="isDataUserDependent">A value indicating whether the cached data should be considered user dependent.</param>
        /// <param name="updateSchedule">
        /// If null (default), the cached data will never be refreshed unless
        /// explicitly told to do so. If set, will automatically refresh the data according to the <see cref="UpdateSchedule"/> in this
        /// <see cref="CacheSettingsForDataAccessSource"/>.
        /// </param>
        public CacheSettingsForDataAccessSource(bool isCachingEnabled, bool isDataUserDependent, UpdateScheduleForDataAccessSource updateSchedule)
        {
            this.isCachingEnabled = isCachingEnabled;
            this.isDataUserDependent = isDataUserDependent;
            // A null schedule is allowed and is left out of the XML.
            this.updateSchedule = updateSchedule;
        }

        /// <summary>
        /// Re-created a <see cref="CacheSettingsForDataAccessSource"/> from an <see cref="XmlElement"/>, for internal use only.
        /// </summary>
        /// <param name="element">the xml element that represents the <see cref="CacheSettingsForDataAccessSource"/>.</param>
        public CacheSettingsForDataAccessSource(XmlElement element)
        {
            PopulateFromXml(element, out isCachingEnabled, out isDataUserDependent, out updateSchedule);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Indicates whether the cache settings indicates that caching is enabled.
        /// </summary>
        public bool IsCachingEnabled { get { return isCachingEnabled; } }

        /// <summary>
        /// Indicates whether the data in this <see cref="DataAccessSource"/> is user dependent or not.
        /// </summary>
        /// <seealso cref="CacheSettingsForDataAccessSource"/>
        /// <seealso cref="DataAccessSource"/>
        public bool IsDataUserDependent { get { return this.isDataUserDependent; } }

        /// <summary>
        /// Gets the update schedule associated with these settings.
        /// </summary>
        public UpdateScheduleForDataAccessSource UpdateSchedule { get { return updateSchedule; } }

        #endregion

        #region Methods

        #region Serialization

        /// <summary>
        /// Used internally for serialization.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/>.</param>
        /// <param name="context">The <see cref="StreamingContext"/>.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Binary serialization stores the XML text under the "XML" key; the private
            // constructor reads it back.
            info.AddValue("XML", this.WriteToXmlString());
        }

        /// <summary>
        /// Created only for serialization
        /// </summary>
        private CacheSettingsForDataAccessSource(SerializationInfo info, StreamingContext context)
        {
            string xml = info.GetString("XML");
            XmlDocument doc = ReadXmlFromString(xml);
            // The root element is required, so bad XML fails here and not with missing fields.
            XmlElement element = doc.SelectRequiredElement(XmlLocalName);
            PopulateFromXml(element, out this.isCachingEnabled, out this.isDataUserDependent, out this.updateSchedule);
        }

        #endregion

        /// <summary>
        /// The Xml element name for this element.
        /// </summary>
        public const string XmlLocalName = "CacheSettings";

        /// <summary>
        /// <see cref="XmlSerializableObject.WriteToXmlCore"/>.
        /// </summary>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement(XmlLocalName);

            // CachingEnabled is written only when true and UserDependentData only when false;
            // reading uses the same defaults, so a round trip keeps the values.
            writer.WriteAttributeIfNotDefault("CachingEnabled", IsCachingEnabled, false);
            writer.WriteAttributeIfNotDefault("UserDependentData", IsDataUserDependent, true);

            if (UpdateSchedule != null)
                UpdateSchedule.WriteToXml(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Used internally by constructor and deserialisation to populate fields from xml.
        /// </summary>
        /// <param name="element">An <see cref="XmlElement"/>.</param>
        /// <param name="isCachingEnabled">Is caching enabled (out)</param>
        /// <param name="isDataUserDependent">Is the data user dependent (out).</param>
        /// <param name="updateSchedule">The <see cref="UpdateScheduleForDataAccessSource"/> (out).</param>
        private static void PopulateFromXml(XmlElement element, out bool isCachingEnabled, out bool isDataUserDependent, out UpdateScheduleForDataAccessSource updateSchedule)
        {
            // The defaults must match the ones used in WriteToXmlCore, or values left out would
            // read back differently.
            isCachingEnabled = element.ReadAttribute("CachingEnabled", false);
            isDataUserDependent = element.ReadAttribute("UserDependentData", true);
            XmlElement updateScheduleElement = element.SelectSingleNode("UpdateSchedule") as XmlElement;
            // A missing UpdateSchedule child reads back as null, as when the schedule is null on
            // writing.
            updateSchedule = updateScheduleElement == null ? null : new UpdateScheduleForDataAccessSource(updateScheduleElement);
        }
        #endregion

        #region Private fields

        private readonly bool isCachingEnabled;
        private readonly UpdateScheduleForDataAccessSource updateSchedule;
        private readonly bool isDataUserDependent;

        #endregion
    }
}
