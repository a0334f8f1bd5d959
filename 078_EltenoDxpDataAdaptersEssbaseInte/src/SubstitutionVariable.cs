using System;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Reads one substitution variable as four strings in a fixed order: application, database,
    /// variable name and value. No field is checked, converted or written back.
    /// </summary>
    internal class SubstitutionVariable
    {
        internal SubstitutionVariable(BinaryReader reader)
        {
            ApplicationName = reader.ReadString();
            DatabaseName = reader.ReadString();
            VariableName = reader.ReadString();
            VariableValue = reader.ReadString();
        }

        public String ApplicationName { get; private set; }
        public String DatabaseName { get; private set; }
        public String VariableName { get; private set; }
        public String VariableValue { get; private set; }
    }
}
