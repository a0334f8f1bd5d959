/*
 * Holds the schema details saved with a Teradata adapter: an optional Compatibility object and,
 * for each stored procedure name, the list of its output parameters. Data comes either from a
 * builder's TdParameter lists or from saved XML. On both paths each parameter is reduced to an
 * immutable OutParameter snapshot of name, type, direction, size, precision and scale.
 * WriteToXmlCore writes the same shape that the XML constructor reads back. GetOutputParameters
 * turns the snapshots into new TdParameter objects.
 */
#pragma warning disable
using System; 
using System.Collections.Generic; 
using System.ComponentModel; 
using System.Data; 
using System.Globalization; 
using System.Linq; 
using System.Xml; 
using Elteno.Dxp.Data.Access; 
using Elteno.Dxp.Xml; 
using Teradata.Client.Provider;

namespace Elteno.Dxp.Data.Adapters.Teradata 
{
    [ImmutableObject(true)]
	internal sealed class TeradataAdapterSchemaInfo : AdapterSchemaInfo
	{
        private readonly Compatibility compatibility;
        private readonly IReadOnlyDictionary<string, IReadOnlyList<OutParameter>> outParameters;

	    public TeradataAdapterSchemaInfo(Compatibility compatibility, IReadOnlyDictionary<string, IReadOnlyList<TdParameter>> outParameters)
	    {
	        this.compatibility = compatibility;
            // Each TdParameter's values are read into an OutParameter, and ToList materializes the
            // result, so the stored lists are fixed at construction instead of being re-evaluated
            // lazily.
            Dictionary<string, IReadOnlyList<OutParameter>> parameters = new Dictionary<string, IReadOnlyList<OutParameter>>();
            foreach (string key in outParameters.Keys)
            {
                parameters[key] = outParameters[key].Select(p => new OutParameter(p)).ToList();
            }
            this.outParameters = parameters;
	    }

        public TeradataAdapterSchemaInfo(XmlElement element)
        {
            var outParameters = new Dictionary<string, IReadOnlyList<OutParameter>>();
            
            foreach (var sp in element.SelectElements("StoredProcedures/StoredProcedure"))
            {
                var parameters = sp.SelectElements("OutParameter").Select(xml => new OutParameter(xml));

                var name = sp.GetAttribute("Name");
                // Assigning through the indexer means a later StoredProcedure element with the
                // same Name replaces an earlier one instead of throwing.
                outParameters[name] = parameters.ToList();
            }

            this.outParameters = outParameters;

            // On this path compatibility is always an object, so WriteToXmlCore writes it; only
            // the builder path can leave it null and skip that output.
            this.compatibility = new Compatibility(element);
        }

        public override void WriteToXmlCore(XmlWriter writer)
        {
            if (compatibility != null)
            {
                compatibility.WriteToXml(writer);
            }

            // The StoredProcedures element is written even with no procedures, so the XML
            // constructor then just finds no StoredProcedure children.
            writer.WriteStartElement("StoredProcedures");
            foreach (var e in outParameters)
            {
                writer.WriteStartElement("StoredProcedure");
                writer.WriteAttributeString("Name", e.Key);

                foreach (var parameter in e.Value)
                {
                    writer.WriteStartElement("OutParameter");
                    parameter.WriteToXml(writer);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

	    public IReadOnlyList<TdParameter> GetOutputParameters(string uniqueProcedureName)
	    {
            // Lookup uses the default case-sensitive ordinal string comparison. An unknown name
            // yields an empty list, never null, and each call returns fresh TdParameter instances.
            if (outParameters.TryGetValue(uniqueProcedureName, out var outs))
	        {
                return outs.Select(p => p.ToTeradataParameter()).ToList();
	        }
            return new List<TdParameter>();
	    }

	    [ImmutableObject(true)]
	    internal sealed class OutParameter : IXmlSerializableObject
	    {
	        private readonly string name;
	        private readonly TdType providerType;
	        private readonly ParameterDirection direction;
	        private readonly int size;
	        private readonly byte precision;
	        private readonly byte scale;

	        public OutParameter(TdParameter parameter)
	        {
	            this.name = parameter.ParameterName;
	            this.providerType = parameter.TdType;
	            this.direction = parameter.Direction;
	            this.size = parameter.Size;
	            this.precision = parameter.Precision;
	            this.scale = parameter.Scale;
	        }

	        public OutParameter(XmlElement element)
	        {
	            name = element.GetAttribute("Name");
	            // Type and Direction must hold enum member names as WriteToXml writes them; a
	            // missing attribute reads as an empty string, which Enum.Parse rejects with an
	            // exception.
	            providerType = (TdType) Enum.Parse(typeof(TdType), element.GetAttribute("Type"));
	            direction = (ParameterDirection) Enum.Parse(typeof(ParameterDirection), element.GetAttribute("Direction"));
	            // Numeric attributes fall back to 0 when missing or unparsable; for example
	            // Precision="300" overflows a byte, so TryParse fails and precision becomes 0.
	            size = Int32.TryParse(element.GetAttribute("Size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var s) ? s : 0;
	            precision = Byte.TryParse(element.GetAttribute("Precision"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var p) ? p : (byte)0;
	            scale = Byte.TryParse(element.GetAttribute("Scale"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var sc) ? sc : (byte)0;
	        }

	        /// <summary>
	        /// Size goes through the constructor, while direction, precision and scale are set
	        /// afterwards, rebuilding the values captured from the original parameter.
	        /// </summary>
	        public TdParameter ToTeradataParameter() =>
	            new TdParameter(name, providerType, size)
	            {
	                Direction = direction,
	                Precision = precision,
	                Scale = scale
	            };

	        public void WriteToXml(XmlWriter writer)
	        {
	            writer.WriteAttributeString("Name", name);
	            writer.WriteAttributeString("Type", providerType.ToString());
	            writer.WriteAttributeString("Direction", direction.ToString());
	            writer.WriteAttributeString("Size", size.ToString(CultureInfo.InvariantCulture));
	            writer.WriteAttributeString("Precision", precision.ToString(CultureInfo.InvariantCulture));
	            writer.WriteAttributeString("Scale", scale.ToString(CultureInfo.InvariantCulture));
	        }
	    }
	}
}
