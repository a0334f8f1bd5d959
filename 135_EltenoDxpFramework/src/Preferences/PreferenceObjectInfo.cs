using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Contains information on the preference object to persist.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal class PreferenceObjectInfo : ISerializable
	{
		private string preferenceObjectName;
		private bool isDefault;
		private object preferenceObjectValue;
		private PreferenceObjectClassInfo preferenceObjectClassInfo;
		/// <summary>
		/// Not serialized, so it is false after loading from a file and must be set again by the
		/// owner.
		/// </summary>
		[NonSerialized] private bool isApplicationDefault;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreferenceObjectInfo"/> class.
		/// </summary>
		/// <param name="classInfo">The class info of the preference object.</param>
		/// <param name="name">The name of the preference object.</param>
        /// <param name="isDefault">A boolean value telling if this preference object contains default values or not.</param>
        /// <param name="value">The contents of the preference object.</param>
		public PreferenceObjectInfo(PreferenceObjectClassInfo classInfo, string name, bool isDefault, object value)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("classInfo", classInfo);

			this.preferenceObjectClassInfo = classInfo;

			this.preferenceObjectName = name;
			this.isDefault = isDefault;
            this.preferenceObjectValue = value;
        }

		/// <summary>
		/// Initializes a copy of this preference object info
		/// </summary>
		/// <param name="info">The preference object info to make a copy of.</param>
		internal PreferenceObjectInfo(PreferenceObjectInfo info)
		{
			this.preferenceObjectClassInfo = info.PreferenceObjectClassInfo;
			this.preferenceObjectName = info.PreferenceObjectName;
			this.isDefault = info.IsDefault;
			this.preferenceObjectValue = info.PreferenceObjectValue;
			this.isApplicationDefault = info.IsApplicationDefault;
		}

		/// <summary>
		/// Gets the preference object class info.
		/// </summary>
		public PreferenceObjectClassInfo PreferenceObjectClassInfo
		{
			get { return this.preferenceObjectClassInfo; }
		}

		/// <summary>
		/// Gets the preference object name.
		/// </summary>
		public string PreferenceObjectName
		{
			get { return this.preferenceObjectName; }
		}

        /// <summary>
        /// Gets or sets the preference object value.
        /// </summary>
        public object PreferenceObjectValue
		{
			get { return this.preferenceObjectValue; }
			set { this.preferenceObjectValue = value; }
		}

        /// <summary>
        /// Gets or sets a boolean value telling if this preference object contains default values or not.
        /// </summary>
        public bool IsDefault
        {
            get { return this.isDefault; }
            set { this.isDefault = value; }
        }

        /// <summary>
        /// Gets a boolean value telling if this preference object contains default values put in by Elteno itself.
        /// </summary>
        public bool IsApplicationDefault
        {
            get { return this.isApplicationDefault; }
            internal set { this.isApplicationDefault = value; }
        }

		#region ISerializable

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		/// <param name="info">Information about the class to deserialize.</param>
		/// <param name="context">The streaming context to use.</param>
		public PreferenceObjectInfo(SerializationInfo info, StreamingContext context)
		{
			// Reads only the four persisted keys; isApplicationDefault is left false after
			// deserialization.
			this.preferenceObjectName = info.GetString("PreferenceObjectName");
            this.isDefault = info.GetBoolean("IsDefault");
            this.preferenceObjectValue = info.GetValue("PreferenceObjectValue", typeof(object));
            this.preferenceObjectClassInfo = (PreferenceObjectClassInfo)info.GetValue("PreferenceObjectClassInfo", typeof(PreferenceObjectClassInfo));
		}

		/// <summary>
		/// Fills a SerializationInfo object with values to serialize for this object.
		/// </summary>
		/// <param name="info">Information about the class to serialize.</param>
		/// <param name="context">Serialization streaming context</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Key names must stay in step with the deserialization constructor for existing files
			// to load.
			info.AddValue("PreferenceObjectName", this.preferenceObjectName);
            info.AddValue("IsDefault", this.isDefault);
            info.AddValue("PreferenceObjectValue", this.preferenceObjectValue, typeof(object));
            info.AddValue("PreferenceObjectClassInfo", this.preferenceObjectClassInfo, typeof(PreferenceObjectClassInfo));
		}

		#endregion
	}
}
