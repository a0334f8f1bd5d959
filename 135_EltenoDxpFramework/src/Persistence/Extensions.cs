using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Persistence
{
	internal static class Extensions
	{
		/// <summary>
		/// Read <paramref name="length"/> bytes from a stream.
		/// 
		/// Throws an System.IO.EndOfStreamException if the stream ends before reading required number of bytes.
		/// 
		/// Useful when reading from network protocols where Stream.Read might return with fewer bytes than requested.
		/// </summary>
		/// <exception cref="System.IO.EndOfStreamException">Stream ends before reading <paramref name="length"/> bytes.</exception>
		/// <returns>Array of <paramref name="length"/> bytes.</returns>
		public static byte[] ReadSpecificLength(this System.IO.Stream stream, long length)
		{
			const int MAXCHUNK = 65536;
			// The whole buffer is allocated up front, so a length read from a stream header sets
			// the memory used even if the stream is shorter.
			var res = new byte[length];
			long totalBytesRead = 0;
			while (totalBytesRead < length)
			{
				// Each read asks for at most 64 KiB, so the int casts below stay in range for
				// every chunk; the offset cast still needs a length within array limits.
				long bytesToRead = Math.Min(MAXCHUNK, length - totalBytesRead);
				int n = stream.Read(res, (int)totalBytesRead, (int)bytesToRead);
				// A zero result means the stream has ended; without this check the loop would
				// never finish.
				if (n == 0)
				{
					throw new System.IO.EndOfStreamException("Incomplete stream");
				}

				totalBytesRead += n;
			}
			return res;
		}

		/// <summary>
		/// A null type matches any entry with the name. Otherwise the entry matches when its stored
		/// type can be assigned to the requested type, or when its value is null.
		/// </summary>
		public static bool ContainsEntry(this SerializationInfo info, string name, Type type)
		{
			SerializationInfoEnumerator iter = info.GetEnumerator();
			while (iter.MoveNext())
			{
				SerializationEntry entry = iter.Current;
				// Names are compared case-sensitively; the whole entry list is scanned for each
				// call.
				if (name.Equals(entry.Name, StringComparison.Ordinal))
				{
					if (type == null)
					{
						return true;
					}
					else
					{
						if (type.IsAssignableFrom(entry.ObjectType))
						{
							return true;
						}
						//a null value is still considered as a match
						else if (info.GetValue<object>(entry.Name) == null)
						{
							return true;
						}
					}
				}
			}
			return false;
		}


		// Checks for existence of an entry in a SerializationInfo that has a value of exactly the specified type.
		// Inheritance and interfaces are ignored when matching the type.
		public static bool ContainsEntryWithExactTypeMatch(this SerializationInfo info, string name, Type type)
		{
			SerializationInfoEnumerator iter = info.GetEnumerator();
			while (iter.MoveNext())
			{
				SerializationEntry entry = iter.Current;
				// Reference comparison of Type objects means a derived type or an interface does
				// not match.
				if (name.Equals(entry.Name, StringComparison.Ordinal) &&
					 object.ReferenceEquals(type, entry.ObjectType))
				{
					return true;
				}
			}
			return false;
		}

		public static bool ContainsEntry(this SerializationInfo info, string name)
		{
			return info.ContainsEntry(name, null);
		}


		/// <summary>
		/// An entry that is present but holds null is returned as null, not as the default.
		/// </summary>
		public static T GetValueOrDefault<T>(this SerializationInfo info, string name, T defaultValue)
		{
			if (!info.ContainsEntry(name))
			{
				return defaultValue;
			}
			else
			{
				return info.GetValue<T>(name);
			}
		}

		public static T GetValue<T>(this SerializationInfo info, string name)
		{
			return (T)info.GetValue(name, typeof(T));
		}

		// Utility method for determining if a serialized stream has a certain property.
		public static bool HasProperty(this SerializationInfo info, Elteno.Dxp.Framework.DocumentModel.PropertyName propertyName)
		{
			return info.ContainsEntry(propertyName.Internals.Name);
		}


		public static bool TryGetValue<T>(this SerializationInfo info, string name, out T value)
		{
			// A missing entry leaves value at default(T); the return value still tells whether the
			// name was present.
			value = info.GetValueOrDefault<T>(name, default(T));
			return info.ContainsEntry(name);
		}
	}
}
