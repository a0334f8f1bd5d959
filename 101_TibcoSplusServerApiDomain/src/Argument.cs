using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    /// <summary>
    /// Argument is a input of the request, for example data.x from R.
    /// </summary>
    public class Argument : DataRequestArgument
    {
        /// <summary>
        /// Name of the input.
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// S-PLus object that is passed to the server from client.
        /// </summary>
        [XmlElement("S-PLUS")]
        public Splus Splus { get; set; }

        /**
         * Constructs argument from the id and {@link SplusObject}.
         * @param aId Id for the argument.
         * @param aValue Values to be added as vector object.
         */
        public Argument(string aId, params SplusObject[] aValue)
        {
            // All the given objects go into one Splus wrapper, in order. An empty params array
            // gives an empty wrapper.
            Id = aId;
            this.Splus = new Splus(aValue);
        }

        /**
         * Constructs argument from the id and {@link SplusObject}.
         * @param aId Id for the argument.
         * @param aValue Value to be set.
         */
        public Argument(string aId, Splus aSplus)
        {
            Id = aId;
            // The given Splus is stored as is, and null is allowed.
            this.Splus = aSplus;
        }

        /// <summary>
        /// Constructs argument from the id and {@link SplusObject}.
        /// </summary>
        /// <param name="aId">Id for the argument</param>
        /// <param name="aValue">Values to be added as vector object</param>
        public Argument(string aId, params int[] aValue)
        {
            Id = aId;
            // The int, double and string overloads each wrap all values in a single Vector.
            this.Splus = new Splus(new SplusObject[] { new Vector(aValue) });
        }

        /**
         * Constructs argument from the id and {@link SplusObject}.
         * @param aId Id for the argument.
         * @param aValue Values to be added as vector object.
         */
        public Argument(string aId, params double[] aValue)
        {
            Id = aId;
            this.Splus = new Splus(new SplusObject[] { new Vector(aValue) });
        }

        /**
         * Constructs argument from the id and {@link SplusObject}.
         * @param aId Id for the argument.
         * @param aValue Values to be added as vector object.
         */
        public Argument(string aId, params string[] aValue)
        {
            Id = aId;
            this.Splus = new Splus(new SplusObject[] { new Vector(aValue) });
        }

        /// <summary>
        /// XmlSerializer needs this constructor to deserialize arguments.
        /// </summary>
        public Argument()
        {}        
    }
}
