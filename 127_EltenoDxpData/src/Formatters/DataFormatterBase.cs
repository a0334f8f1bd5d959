using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// Represents the base class for all data formatters in the Elteno.Dxp.Data.Formatters namespace.
	/// It provides base functionality for converting a value from and to a string. 
	/// Value in this context is defined as an object of any type. 
	/// </summary>
	/// <remarks>
	/// Data formatters are used for converting displayable values from objects to strings and the other 
	/// way around. 
	/// <para>
	/// A formatter could be read only, this means that its properties cannot be altered. 
	/// New formatters are created with default settings and editable property. Inorder to get a Read only 
	/// instance of the current object, use the AsReadOnly() to create one.
	/// </para>
	/// </remarks>
	/// <seealso cref="Elteno.Dxp.Data.Formatters"/>
	/// <seealso cref="Elteno.Dxp.Data.IFormattable"/>
	/// <seealso cref="Elteno.Dxp.Data.IIntegerFormattable"/>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(10, 10)]
	public abstract class DataFormatterBase : IDataFormatter, ICloneable, ISerializable
	{
		internal const string MissingCurrencyCultureDuringDeserialization = "MissingCurrencyCultureDuringDeserialization";
		bool readOnly = false;
		bool exactParse = false;
		CultureInfo cultureInfo = null;
		string emptyString = null;
		bool hasEmptyString = false;

		/// <summary>
		/// Converts the value to its displayable string representation. 
		/// </summary>
		/// <param name="obj">A value to be formatted.</param>
		/// <returns>A string representation of the value.</returns>
		/// <exception cref="System.InvalidCastException">
		/// Cannot cast from the specified data type to this formatter's data type.
		/// </exception>
		/// <seealso cref="Elteno.Dxp.Data.DataType.System"/>
		/// <remarks>
		/// If the value does not have a representation with the required properties the 
		/// result of this method shall be the same as a call to FormatInvalid(null).
		/// </remarks>
		[ApiVersion("2.0")]
		public abstract string Format(object obj);

		/// <summary>
		/// Converts a string representation of a value to the actual value. 
		/// </summary>
		/// <param name="str">A string to be parsed as the value.</param>
		/// <returns>The value represented by the string.</returns>
		/// <exception cref="System.FormatException">The string could not be converted into the actual value.</exception>
		/// <remarks>
		/// If the string is the same as the one returned by the <see cref="FormatInvalid()">FormatInvalid()</see>
		/// method then a NULL value is returned
		/// </remarks>
		[ApiVersion("2.0")]
		public abstract object Parse(string str);

		/// <summary>
		/// Initializes the object. 
		/// </summary>
		[Protected]
		internal DataFormatterBase()
		{
		}

		/// <summary>
		/// Initializes the object by copying the settings from another data formatter.
		/// </summary>
		/// <param name="other">The data formatter to copy.</param>
		[Protected]
		internal DataFormatterBase(DataFormatterBase other)
		{
			// Throws when other is null, so every field below may be read without a null check.
			Robustness.ValidateArgumentNotNull("other", other);

			if (other.cultureInfo != null)
			{
				// The copy gets a read-only culture, so changes to the source culture object
				// cannot leak into this formatter.
				cultureInfo = CultureInfo.ReadOnly(other.cultureInfo);
			}
			exactParse = other.exactParse;
			// Both the text and the hasEmptyString flag are copied, so a copy keeps an explicitly
			// set empty text, including null, rather than falling back to the resource default.
			emptyString = other.emptyString;
			hasEmptyString = other.hasEmptyString;
		}

		/// <summary>
		/// Deserializes a DataFormatterBase object. For deserialization use the <see cref="ISerializable"/> interface.
		/// </summary>
		[ApiVersion("2.0")]
		protected DataFormatterBase(SerializationInfo info, StreamingContext context)

		{
			// Field names must match GetObjectData exactly; a renamed key makes GetBoolean or
			// GetString throw on data written earlier.
			readOnly = info.GetBoolean("ReadOnly");
			exactParse = info.GetBoolean("ExactParse");

			// A null name means the formatter was localized when saved, so cultureInfo stays null
			// and the thread culture is used again.
			string name = info.GetString("CultureInfoName");
			bool useUserOverride = info.GetBoolean("UseUserOverride");
			if (name != null)
			{
				cultureInfo = new CultureInfo(name, useUserOverride);
			}
		}

		/// <summary>
		/// Gets the <see cref="CultureInfo"/> information used by this <see cref="DataFormatterBase"/>. 
		/// If never set, the CurrentCulture of the current thread is returned.
		/// </summary>
		/// <remarks>Setting this property to a non-null value, will make the <see cref="Elteno.Dxp.Data.Formatters.DataFormatterBase.IsLocalized"/> property return a <c>false</c> value. 
		/// Setting it to null will localize the formatter again and the <see cref="IsLocalized"/> value will return a <c>true</c> value.</remarks>
		[ApiVersion("2.0")]
		public virtual CultureInfo CultureInfo
		{
			[ApiVersion("2.0")]
			get
			{
				// A null field means localized: each call follows the current thread's culture, so
				// results can differ between threads.
				return cultureInfo ?? Thread.CurrentThread.CurrentCulture;
			}
			[ApiVersion("2.0")]
			[Obsolete("Use CultureName instead.")]
			set
			{
				CultureName = value != null ? value.Name : null;
			}
		}

		internal void SetCultureInfoDoNotUse(CultureInfo cultureInfo)
		{
			// Bypasses CheckReadOnly, so it also changes formatters that are already read-only.
			this.cultureInfo = CultureInfo.ReadOnly(cultureInfo);
		}

		/// <summary>
		/// Gets or sets culture name. 
		/// </summary>
		/// <remarks>
		/// <para>
		/// It could be null indicating that there isn't a selected culture. If ignored a culture could be
		/// selected based on the context the formatter is being used.
		/// </para>
		/// </remarks>
		public string CultureName
		{
			[ApiVersion("12.0.0")]
			get
			{
				return cultureInfo?.Name;
			}
			[ApiVersion("12.0.0")]
			set
			{
				CheckReadOnly();
				// Null makes the formatter localized again and IsLocalized returns true.
				cultureInfo = (value == null) ? null : CultureFactory.CreateCulture(value);
			}
		}

		/// <summary>
		/// Gets if this <see cref="DataFormatterBase"/> is in read-only mode. In read-only mode the properties cannot be altered.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsReadOnly
		{
			[ApiVersion("2.0")]
			get { return readOnly; }
		}

		/// <summary>
		/// Gets a value if this object is localized. A localized formatter reflects changes in CurrentCulture.
		/// </summary>
		/// <remarks>If the <see cref="Elteno.Dxp.Data.Formatters.DataFormatterBase.CultureInfo"/> property has been set, even once, this property will return false.
		/// To make a localizable formatter just set the value of CultureName to null.
		/// </remarks>
		/// <example>
		/// This sample shows how make a formatter localizable and then make it a non-localized formatter.
		/// <code>
		/// DataFormatterBase formatter = DataFormatterBase.CreateDefault(DataType.Currency);
		/// formatter.IsLocalized; // true
		/// formatter.CultureInfo = CultureInfo.GetCultureInfo("sv-SE");
		/// formatter.IsLocalized; // false
		/// formatter.CultureInfo = null;
		/// formatter.IsLocalized; // true
		/// </code>
		/// </example>
		public bool IsLocalized
		{
			[ApiVersion("3.0.0")]
			get { return cultureInfo == null; }
		}

		/// <summary>
		/// Gets or sets a value if this formatter is strictly following its formatting template when parsing. The default value is false.
		/// </summary>
		/// <remarks> 
		/// <para>
		/// This property is only used when parsing strings and defines whether the input string has to be strictly following formatting template. 
		/// If it is set to false lenient parsing is used, otherwise exact parsing is performed.
		/// </para>
		/// <para>Note that all formatters does not support lenient parsing. If exact parsing is selected the value will always be true,
		/// i.e. setting this property to false will have no effect. </para>
		/// </remarks>
		/// <example> The NumberFormatter supports lenient parsing and will parse any input string which starts with a number, ignoring all non-numeric characters at the end:
		/// <code>
		/// NumberFormatter defaultFormatter = new NumberFormatter();
		/// defaultFormatter.Parse("1.5") ; // will return 1.5
		/// defaultFormatter.Parse("1.5s"); // will return 1.5, non-numeric characters are ignored
		/// defaultFormatter.Parse("s1.5") ; // will throw FormatException as input does not start with a number
		/// defaultFormatter.ExactParse = true;
		/// defaultFormatter.Parse("1.5"); // will return 1.5
		/// defaultFormatter.Parse("1.5s"); // will throw FormatException as the input strings is not exactly number, there is is a non-numeric character at the end
		/// </code>
		/// </example>
		[ApiVersion("2.0")]
		public bool ExactParse
		{
			[ApiVersion("2.0")]
			get
			{
				return exactParse;
			}
			[ApiVersion("2.0")]
			set
			{
				CheckReadOnly();
				exactParse = value;
			}
		}

		/// <summary>
		/// Gets or sets the string representing empty values. The default value is string.Empty.
		/// </summary>
		[ApiVersion("2.0")]
		public string EmptyString
		{
			[ApiVersion("2.0")]
			get { return hasEmptyString ? emptyString : Resources.Formatter_EmptyString; }
			[ApiVersion("2.0")]
			set
			{
				CheckReadOnly();
				// Assigning the current value does not set hasEmptyString, so setting null on a
				// new formatter keeps the resource default.
				if (this.emptyString != value)
				{
					this.emptyString = value;
					this.hasEmptyString = true;
				}
			}
		}
		/// <summary>
		/// Returns a read-only version of the specified DataFormatterBase.
		/// Returns the newly created object if formatter is writeable or the parameter object if it's already readonly
		/// </summary>
		/// <param name="formatter">Data formatter object</param>
		/// <returns>Read only version of the DataFormatterBase object.</returns>
		[ApiVersion("2.0")]
		public static DataFormatterBase AsReadOnly(DataFormatterBase formatter)
		{
			Robustness.ValidateArgumentNotNull("formatter", formatter);
			return formatter.AsReadOnly();
		}

		/// <summary>
		/// Converts the specified string that an error has occurred into its displayable string representation.
		/// </summary>
		[ApiVersion("2.0")]
		public virtual string FormatInvalid(string error)
        {
            // A null error yields the empty-value text; otherwise the error is prefixed, so
            // "Overflow" shows as "#Overflow".
            return error == null ? EmptyString : "#" + error;
        }

		/// <summary>
		/// Converts the specified string representation of a value to the corresponding value. A return value indicates whether the conversion succeeded. 
		/// For base class implementations of this method, this function should be exactly the same as Parse() but
		/// catching as a ref and returning success parameters instead of throw FormatException when the operations
		/// fails.
		/// </summary>
		/// <param name="str">A string containing a value to convert.</param>
		/// <param name="result">A valiable to receive the result. If the parsing failed, this value is assigned an undefined value. </param>
		/// <returns><c>true</c> if the string was converted successfully; otherwise, <c>false</c>.</returns>
		[ApiVersion("2.0")]
		public virtual bool TryParse(string str, out object result)
		{
			// Only FormatException becomes false; any other exception from Parse still propagates.
			try
			{
				result = Parse(str);
				return true;
			}
			catch (FormatException)
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Creates a copy of the object.
		/// </summary>
		[ApiVersion("2.0")]
		public object Clone()
		{
			return CloneCore();
		}

		/// <summary>
		/// Determines whether the specified <see cref="DataFormatterBase"/> is equal
		/// with the current <c>DataFormatterBase</c>
		/// </summary>
		/// <param name="obj">
		/// The <see cref="DataFormatterBase"/> object to compare with the current <see cref="DataFormatterBase"/>
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified Object is equal
		/// to the current <see cref="DataFormatterBase"/>; otherwise, false.
		/// </returns>
		[ApiVersion("2.0")]
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			if (obj == null)
				return false;

			DataFormatterBase other = obj as DataFormatterBase;

			if (ReferenceEquals(other, null))
				return false;

			if (ExactParse != other.ExactParse)
				return false;

			if (EmptyString != other.EmptyString)
				return false;

			// Compares the effective cultures, so a localized formatter equals one pinned to the
			// current thread's culture until that culture changes.
			if (!CultureInfo.Equals(other.CultureInfo))
				return false;

			return true;
		}

		/// <summary>
		/// Serves as a hash function for a <see cref="DataFormatterBase"/> object
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="DataFormatterBase"/>
		/// </returns>
		[ApiVersion("2.0")]
		public override int GetHashCode()
		{
			// Hashes the same three effective values that Equals compares, so equal formatters
			// hash alike.
			int hash = 23;

			hash = hash * 37 + CultureInfo.GetHashCode();
			hash = hash * 37 + EmptyString.GetHashCodeOrdinal();
			hash = hash * 37 + exactParse.GetHashCode();

			return hash;
		}

		/// <summary>
		/// Serializes this object for the <see cref="ISerializable" /> system
		/// </summary>
		[ApiVersion("2.0")]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("ReadOnly", readOnly);
			info.AddValue("ExactParse", exactParse);

			string name = null;
			// A localized formatter writes a null name and true; the reading constructor ignores
			// the flag when the name is null.
			bool useUserOverride = true;
			if (cultureInfo != null)
			{
				name = cultureInfo.Name;
				// The user-override flag is kept so deserialization rebuilds the culture with the
				// same override setting.
				useUserOverride = cultureInfo.UseUserOverride;	
			}
			info.AddValue("CultureInfoName", name);
			info.AddValue("UseUserOverride", useUserOverride);
		}

		/// <summary>
		/// Tries to get a non-callback Cxx formatter for this formatter.
		/// </summary>
		/// <param name="nonCallbackFormatter">The returned non-callback formatter, null if a non-callback implementation does not exist.</param>
		/// <returns><c>true</c> if a non-callback formatter is available; <c>false</c> otherwise.</returns>
		[DoNotUseOutsideAssembly]
		internal bool TryGetCxxFormatter(out CxxFormatter nonCallbackFormatter)
		{
			// Subclasses without a CreateCxxFormatter override return null, so this reports false.
			nonCallbackFormatter = CreateCxxFormatter();
			return nonCallbackFormatter != null;
		}

		/// <summary>
		/// Returns if the formatter depends on the CultureInfo settings or not. If that is not the case a script API formatting will be more efficient.
		/// </summary>
		/// <returns><c>true</c> if the formatter depends on CultureInfo settings otherwise <c>false</c>.</returns>
		[DoNotUseOutsideAssembly, Protected]
		internal virtual bool DependsOnCultureInfo()
		{
			return false;
		}

		[Protected]
		internal virtual CxxFormatter CreateCxxFormatter()
		{
			return null;
		}

		internal string FormatInvalid()
		{
			return EmptyString;
		}

		internal DataFormatterBase AsReadOnly()
		{
			// A formatter that is already read-only is returned as is, with no copy.
			if (readOnly) return this;

			// CloneCore always clears readOnly, so the flag is set after cloning.
			DataFormatterBase d = (DataFormatterBase)Clone();
			d.readOnly = true;
			return d;
		}

		/// <summary>
		/// Should only be called form hash value creation.
		/// </summary>
		[Protected]
		internal void SetReadOnly()
		{
			this.readOnly = true;
		}

		internal DataFormatterBase AsWriteable()
		{
			// A writable formatter is returned as is, so changes made through the result also
			// change the original.
			if (!readOnly) return this;

			DataFormatterBase d = (DataFormatterBase)Clone();
			d.readOnly = false;
			return d;
		}

        internal virtual object CloneCore()
        {
            DataFormatterBase d = (DataFormatterBase)MemberwiseClone();
            if (d.cultureInfo != null)
            {
                // The culture is cloned so the copy does not share a read-only culture instance
                // with the original.
                d.cultureInfo = (CultureInfo)d.cultureInfo.Clone();
            }
            // Every clone starts writable; AsReadOnly sets the flag again afterwards.
            d.readOnly = false;
            return d;
        }

        internal virtual void AddToHashValue(HashValueBuilder hashValueBuilder)
		{
			// Uses the effective culture name, so a localized formatter contributes the current
			// thread's culture.
			hashValueBuilder.Add(CultureInfo.Name);
		}

		[ApiVersion("2.0")]
		protected void CheckReadOnly()
		{
			if (IsReadOnly)
			{
				throw new InvalidOperationException("Could not change setting. Object is read only.");
			}
		}
	}
}
