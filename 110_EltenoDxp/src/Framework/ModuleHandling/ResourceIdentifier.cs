/*
 * Pairs a resource name with a culture and gives the pair value equality, so it can serve as a
 * lookup key. A null culture becomes the invariant culture. CreateFromAttributes reads the pair
 * from named XML attributes, and WriteToAttributes writes it back under the same attribute names.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    internal class ResourceIdentifier
    {
        private readonly string name;
        private readonly CultureInfo culture;

        internal ResourceIdentifier(string name, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A resource must have a non empty name.");
            } 
            this.name = name;
            // Defaulting here means Culture, GetHashCode, Equals and ToString never see a null
            // culture.
            if (culture == null)
            {
                this.culture = CultureInfo.InvariantCulture;
            } 
            else
            {
                this.culture = culture;
            }
        }

        public string Name
        {
            get { return this.name; }
        }

        public CultureInfo Culture
        {
            get { return this.culture; }
        }

        public static ResourceIdentifier CreateFromAttributes(XmlElement xmlElement, string nameAttributeName, string cultureAttributeName)
        {
            XmlAttribute nameAttribute = xmlElement.Attributes[nameAttributeName];

            if (nameAttribute != null)
            {
                string name = nameAttribute.Value;
                // A missing or empty name attribute yields null rather than an exception. An
                // unknown culture name is passed straight to the CultureInfo constructor and can
                // throw there.
                if (!string.IsNullOrEmpty(name))
                {
                    CultureInfo culture = null;
                    XmlAttribute cultureAttribute = xmlElement.Attributes[cultureAttributeName];
                    if (cultureAttribute != null)
                    {
                        culture = new CultureInfo(cultureAttribute.Value);
                    }
                    return new ResourceIdentifier(name, culture);
                }
                return null;
            }
            return null;
        }

        public void WriteToAttributes(XmlElement xmlElement, string nameAttributeName, string cultureAttributeName)
        {
            xmlElement.SetAttribute(nameAttributeName, this.Name);
            // Culture is never null, so the culture attribute is always written. For the invariant
            // culture it is written with the invariant culture's empty name.
            if (this.Culture != null)
            {
                xmlElement.SetAttribute(cultureAttributeName, this.Culture.Name);
            }
        }


        /// <summary>
        /// Equal identifiers, meaning the same case-sensitive name and an equal culture, hash alike
        /// because both parts feed the sum.
        /// </summary>
        public override int GetHashCode()
        {
            return this.name.GetHashCode() + this.culture.GetHashCode();
        }


        public override bool Equals(object obj)
        {
            if (!(obj is ResourceIdentifier)) {
                return false;
            }

            ResourceIdentifier id = (ResourceIdentifier) obj;
            return this.name.Equals(id.name) && this.culture.Equals(id.culture);
        }

        /// <summary>
        /// Object.Equals handles null on either side before calling the override, so two nulls
        /// compare equal and one null compares unequal.
        /// </summary>
        public static bool operator ==(ResourceIdentifier ri1, ResourceIdentifier ri2)
        {
            return Object.Equals(ri1, ri2);
        }

        public static bool operator !=(ResourceIdentifier ri1, ResourceIdentifier ri2)
        {
            return !Object.Equals(ri1, ri2);
        }
        
        public override string ToString()
        {
            // For example, name Logo with culture sv-SE gives "Logo (sv-SE)", and with the
            // invariant culture it gives just "Logo".
            if (string.IsNullOrEmpty(culture.Name))
            {
                return this.name;
            }
            return this.name + " (" + culture.Name + ")";
        }
    }
}
