/*
 * Holds a feature map's name and its ordered axis names. The name must be a non-empty string and
 * the axis names must not be null, and the axis names are copied into an immutable list when the
 * object is built.
 */
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    [NotPersisted]
    [System.Serializable]
    internal sealed class FeatureMapDefinition
    {
        readonly string name;
        readonly ImmutableList<string> axisNames;

        public FeatureMapDefinition(string name, IEnumerable<string> axisNames)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Robustness.ValidateArgumentNotNull("axisNames", axisNames);

            this.name = name;
            this.axisNames = new ImmutableList<string>(axisNames);
        }

        public string Name
        {
            get { return this.name; }
        }

        public IList<string> AxisNames
        {
            get { return this.axisNames; }
        }

        /// <summary>
        /// Writes the name, a space, then each axis followed by a comma; for example, "Map" with
        /// axes X and Y gives "Map X,Y,", and no axes gives "Map ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(name);
            stringBuilder.Append(' ');
            foreach (string axisName in axisNames)
            {
                stringBuilder.Append(axisName);
                stringBuilder.Append(',');
            }
            return stringBuilder.ToString();
        }
    }
}
