using System;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// Value properties about a data value.
	/// </summary>
	[ApiVersion("2.2.0")]
	public class DataValueProperties : IEquatable<DataValueProperties>, IDataCacheValueType
	{
		private readonly string contentType;
		private readonly DataType dataType;

		internal DataValueProperties(string contentType, DataType dataType)
		{
			Robustness.ValidateArgumentNotNull("dataType", dataType);
			// A null content type is normalised to an empty string, so GetHashCode and Equals
			// never see null and a null and an empty content type compare equal.
			this.contentType = contentType ?? string.Empty;
			this.dataType = dataType;
		}

		internal DataValueProperties(DataColumnProperties dataColumnProperties)
		{
			Robustness.ValidateArgumentNotNull("dataColumnProperties", dataColumnProperties);
			// Same normalisation as the other constructor, so instances built from column
			// properties compare equal to ones built directly.
			this.contentType = dataColumnProperties.ContentType ?? string.Empty;
			this.dataType = dataColumnProperties.DataType;
		}

		/// <summary>
		/// Gets the content type of this instance.
		/// </summary>
		[ApiVersion("2.2.0")]
		public string ContentType
		{
			[ApiVersion("2.2.0")]
			get
			{
				return contentType;
			}
		}

		/// <summary>
		/// Gets the DataType of values with this instance.
		/// </summary>
		[ApiVersion("2.2.0")]
		public DataType DataType
		{
			[ApiVersion("2.2.0")]
			get
			{
				return dataType;
			}
		}

		/// <summary>
		/// Currently not supported, always returns false;
		/// </summary>
		/// <param name="propertyName">The name of the property to test.</param>
		/// <returns>false</returns>
		[ApiVersion("2.2.0")]
		public bool HasPropertyValue(string propertyName)
		{
			// No named properties are exposed, so this is always false whatever the name.
			return false;
		}

		/// <summary>
		/// Currently not supported, always throws an exception.
		/// </summary>
		/// <param name="propertyName">The name of the property to retrieve.</param>
		/// <returns>never returns.</returns>
		/// <exception cref="System.ArgumentException">The property name does not exist</exception>
		[ApiVersion("2.2.0")]
		public object GetPropertyValue(string propertyName)
		{
			// Always throws, matching HasPropertyValue never reporting a value.
			throw ExceptionHelper.Argument("The property name does not exist.");
		}

		/// <summary>
		/// Gets a hash code for this instance.
		/// </summary>
		/// <returns>
		/// The hash code.
		/// </returns>
		[ApiVersion("2.2.0")]
		public override int GetHashCode()
		{
			// Combines the two fields used by Equals, so equal instances give equal hashes; 23 *
			// 37 is 851, and the arithmetic that follows is unchecked by default in C#.
			return (((unchecked(23 * 37) + contentType.GetHashCode()) * 37) + dataType.GetHashCode());
		}

		/// <summary>
		/// Determines whether this instance is equal to the specified <see cref="System.Object"/>.
		/// </summary>
		/// <param name="obj">The <see cref="System.Object"/> to test for equality.</param>
		/// <returns>
		/// <c>true</c> if this instance is equal to the specified <see cref="System.Object"/>; otherwise, <c>false</c>.
		/// </returns>
		[ApiVersion("2.2.0")]
		public override bool Equals(object obj)
		{
			DataValueProperties that = obj as DataValueProperties;
			// A non-DataValueProperties argument becomes null and Equals(DataValueProperties)
			// returns false for it.
			return Equals(that);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// True if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		[ApiVersion("2.2.0")]
		public bool Equals(DataValueProperties other)
		{
			if (other == null)
			{
				return false;
			}
			else
			{
				// Content type is compared as an ordinal string and data type through its own
				// Equals; both fields feed GetHashCode, and they must stay in step.
				return (contentType == other.contentType)
					&& dataType.Equals(other.dataType);
			}
		}

		#region IDataCacheValueType Members

		int IDataCacheValueType.ByteSize
		{
			get { return 8; }
		}

		bool IDataCacheValueType.Immutable
		{
			// Instances never change after construction because both fields are readonly.
			get { return true; }
		}

		int IDataCacheValueType.SizeWithChildren
		{
			// The content type string is passed to DataType.SizeOf to size the value together with
			// its children.
			get { return DataType.SizeOf(contentType); }
		}
		#endregion
	}
}
