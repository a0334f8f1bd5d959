using System;
using System.Linq;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Used to specify mapping of enum persistence values for specific file version.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = true, Inherited = false)]
	internal sealed class EnumVersionMapAttribute : Attribute
	{
		/// <summary>
		/// The pair stored here comes from the two version numbers given to the constructor; it is
		/// built as a plain object, never read from the enum itself.
		/// </summary>
		private readonly PersistenceVersionAttribute fromVersion;
		/// <summary>
		/// Compared as text, so it matches a stored value by its name rather than by its number.
		/// </summary>
		private readonly string mapFromValue;
		private readonly object mapToValue;

		/// <summary>
		/// The version mapped from,
		/// </summary>
		public PersistenceVersionAttribute FromVersion
		{
			get
			{
				return fromVersion;
			}
		}

		/// <summary>
		/// The value to be mapped from, if an object with the from FromVersion and with this value is intended to be deserialized, 
		/// it is converted to an object with the Framework version value.
		/// </summary>
		public string MapFromValue
		{
			get
			{
				return mapFromValue;
			}
		}

		/// <summary>
		/// The object to which the enum should be converted to
		/// </summary>
		public object MapToValue
		{
			get
			{
				return mapToValue;
			}
		}

		/// <summary>
		/// Initializes a new instance of the EnumVersionMapAttribute class.
		/// </summary>
		public EnumVersionMapAttribute(int fromMajorVersion, int fromMinorVersion, string mapFromValue, object mapToValue)
		{
			// For example, (7, 2, "Old", X) maps the stored text "Old" from file version 7.2 to X.
			fromVersion = new PersistenceVersionAttribute(fromMajorVersion, fromMinorVersion);
			this.mapFromValue = mapFromValue;
			this.mapToValue = mapToValue;
		}
	}

}
