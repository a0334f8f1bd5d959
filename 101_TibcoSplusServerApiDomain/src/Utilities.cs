using System;
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain
{
	public static class Utilities
	{
		/// <summary>
		/// Caches each enum value's attribute. All access to the dictionary is done while holding
		/// a lock on it.
		/// </summary>
		private static readonly Dictionary<Enum, StringValueAttribute> stringValues = new Dictionary<Enum, StringValueAttribute>();

		public static string GetStringValue(Enum value)
		{
			string output = null;
			Type type = value.GetType();

			//Check first in our cached results...
			lock (stringValues)
			{
			if (stringValues.ContainsKey(value))
			{
				// ReSharper disable once PossibleNullReferenceException
				output = stringValues[value].Value;
			}
			else
			{
				// Only the first StringValueAttribute is used. A value with none returns null and
				// is not cached, so it is looked up again on every call.
				System.Reflection.FieldInfo fi = type.GetField(value.ToString());
				StringValueAttribute[] attrs = fi.GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[] ;
				// ReSharper disable once PossibleNullReferenceException
				if (attrs.Length > 0)
				{
					stringValues.Add(value, attrs[0]);
					output = attrs[0].Value;
				}
			}
			}

			return output;
		}

	}
}
