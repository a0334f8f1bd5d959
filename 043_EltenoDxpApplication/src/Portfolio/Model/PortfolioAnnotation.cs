using System;
using System.ComponentModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Portfolio.Model
{
	/// <summary>
	/// A key-value pair style Annotation on a <see cref="PortfolioNode"/>Portfolio list or element class.
	/// </summary>
	internal class PortfolioAnnotation : IContentEquatable<PortfolioAnnotation>, ICloneable, IXmlSerializable
	{
		private string name;
		private string value;

		/// <summary>
		/// Initializes a new instance of the <see cref="PortfolioAnnotation"/> class.
		/// </summary>
		public PortfolioAnnotation()
		{
			Type = PortfolioAnnotationType.String;
			Value = string.Empty;
			Name = string.Empty;
		}

		/// <summary>
		/// A string that <see cref="ToString"/> uses.
		/// </summary>
		public string DisplayName
		{
			get
			{
				// If both Name and Value are empty, the result is an empty string.
				string result = string.Empty;
				bool nameIsNotNullOrEmpty = !string.IsNullOrEmpty(Name);
				bool valueIsNotNullOrEmpty = !string.IsNullOrEmpty(Value);
				if (nameIsNotNullOrEmpty && valueIsNotNullOrEmpty)
				{
					result = Localization.Format(DisplayNameTemplate, Name, Value);
				}
				else if (nameIsNotNullOrEmpty)
				{
					result = Name;
				}
				else if (valueIsNotNullOrEmpty)
				{
					result = Value;
				}
				return result;
			}
		}

		/// <summary>
		/// A descriptive name for the annotation. A name should be given.
		/// </summary>
		/// <exception cref="ArgumentNullException">value is null.</exception>
		[DefaultValue("")]
		public string Name
		{
			get { return name; }
			set
			{
				Robustness.ValidateArgumentNotNull("Name", value);
				name = value;
			}
		}

		/// <summary>
		/// Indicates the value type of this annotations value, and how the host should interpret the value. 
		/// Could, for example, tell whether the value is a hyperlink or a string.
		/// </summary>
		[DefaultValue(PortfolioAnnotationType.String)]
		public PortfolioAnnotationType Type { get; set; }

		/// <summary>
		/// The actual string value describing the <see cref="PortfolioNode"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">value is null.</exception>
		[DefaultValue("")]
		public string Value
		{
			get { return value; }
			set
			{
				Robustness.ValidateArgumentNotNull("Value", value);
				this.value = value;
			}
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance
		/// </summary>
		/// <returns>A cloned instance of this annotation</returns>
		public virtual PortfolioAnnotation Clone()
		{
			// Shallow copy. The strings and the enum value are immutable, so the clone is
			// independent.
			return (PortfolioAnnotation)MemberwiseClone();
		}

		/// <summary>
		/// Gets a string representation of this object (for debugging purposes)
		/// </summary>
		/// <returns>The string</returns>
		public override string ToString()
		{
			return DisplayName;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Whether the specified object is equal in content, must only be called when this object is not
		/// null, which should be checked by the caller.
		/// </summary>
		/// <param name="other">The other value to compare equality to</param>
		/// <returns>True if equal, false otherwise</returns>
		public bool EqualContent(PortfolioAnnotation other)
		{
			// Compares Name and Value ordinally and also compares Type. Unlike the summary says,
			// null is accepted and simply returns false.
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			return
			other.name.EqualsOrdinal(name) &&
			other.value.EqualsOrdinal(value) &&
			(other.Type.Equals(Type));
		}

		/// <summary>
		/// Returns a hash code based on content only. Not to be correlated to Equals().
		/// </summary>
		public int GetContentHashCode()
		{
			const int Prime = 37;			
			// For example, with an empty name and value, the result is ((23*37+h1)*37+h2)*37+Type
			// hash.
			int hashCode = 23;			
			
			if ( name != null )				
				hashCode = hashCode * Prime + name.GetHashCodeOrdinal();			
			
			if (value != null)				
				hashCode = hashCode * Prime + value.GetHashCodeOrdinal();

			hashCode = hashCode * Prime + Type.GetHashCode();

			return hashCode;			
		}

		public XmlSchema GetSchema()
		{
			return null;
		}


		public void ReadXml(XmlReader reader)
		{
			reader.MoveToContent();

			string nameTemp = reader.GetAttribute("Name");
			// A missing or empty attribute keeps the current value. For a new instance, that is an
			// empty name and the String type.
			if (!string.IsNullOrEmpty(nameTemp))
			{
				Name = nameTemp;
			}
			string typeString = reader.GetAttribute("Type");
			if (!string.IsNullOrEmpty(typeString))
			{
				// Enum.Parse accepts both names and numbers, so an undefined number parses without
				// error. The range check rejects values outside String..Hyperlink.
				Type = (PortfolioAnnotationType)Enum.Parse(typeof(PortfolioAnnotationType), typeString);
				if (Type < PortfolioAnnotationType.String || Type > PortfolioAnnotationType.Url)
				{
					throw new InvalidOperationException(Localization.FormatInvariant("Incorrect value for the Annotation Type (was {0})", typeString));
				}
			}
			
			// This reads the text content and moves past the element's end tag.
			Value = reader.ReadElementContentAsString();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement( "Annotation" );
			writer.WriteAttributeString( "Name", Name);
			// The type is written as its number, and ReadXml parses it back through Enum.Parse.
			writer.WriteAttributeString("Type", ((int)Type).ToString(Localization.InvariantCulture));
			writer.WriteString( Value );
			writer.WriteEndElement();
		}

		private static readonly string DisplayNameTemplate = Elteno.Dxp.Application.Properties.Resources.AnnotationDisplayTemplate;
	}
}
