using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Contains information on the preference object class.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	internal class PreferenceObjectClassInfo : ISerializable
	{
		private readonly string preferenceObjectClassName;
		private readonly Type preferenceObjectType;

		/// <summary>
		/// Creates an instance of the preference object class info.
		/// </summary>
		/// <param name="className">Name of the class of the preference object</param>
		/// <param name="objectType">The object type of this preference object.</param>
		public PreferenceObjectClassInfo(string className, Type objectType)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("className", className);
			Robustness.ValidateArgumentNotNull("objectType", objectType);

			this.preferenceObjectClassName = className;
			this.preferenceObjectType = objectType;
		}

		/// <summary>
		/// The class name of the preference object.
		/// </summary>
		public string PreferenceObjectClassName
		{
			get { return this.preferenceObjectClassName; }
		}

		/// <summary>
		/// The object type of this preference object.
		/// </summary>
		public Type PreferenceObjectType
		{
			get { return this.preferenceObjectType; }
		}

		#region ISerilizable

		/// <summary>
		/// Constructor for deserialization.
		/// </summary>
		/// <param name="info">Information about the class to deserialize.</param>
		/// <param name="context">The streaming context to use.</param>
		public PreferenceObjectClassInfo(SerializationInfo info, StreamingContext context)
		{
			this.preferenceObjectClassName = info.GetString("PreferenceObjectClassName");
			this.preferenceObjectType = (Type) info.GetValue("PreferenceObjectType", typeof(Type));
		}

		/// <summary>
		/// Fills a SerializationInfo object with values to serialize for this object.
		/// </summary>
		/// <param name="info">Information about the class to serialize.</param>
		/// <param name="context">Serialization streaming context</param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These key names must match the deserialization constructor; renaming one breaks
			// reading files written earlier.
			info.AddValue("PreferenceObjectClassName", this.preferenceObjectClassName);
			info.AddValue("PreferenceObjectType", this.preferenceObjectType, typeof(Type));
		}
		#endregion
	}
}
