/*
 * Holds the variable and parameter declarations of one named HANA metadata object for derived
 * classes, and moves them to and from XML. Variables sit in a dictionary keyed by name, so a later
 * entry with the same name replaces the earlier one, while parameters sit in a set ordered by a
 * position comparer. Derived classes call the Load methods to fill both stores from a metadata
 * element and the Write methods to emit them, and callers use the lookups and the copied views.
 */
namespace Elteno.Dxp.Data.Adapters.Hana
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Elteno.Dxp.Xml;

    internal abstract class AbstractHanaMetadata
    {
        protected const string EltenoNameAttributeName = "Name";
        protected const string FunctionCallSyntaxAttributeName = "FunctionCallSyntax";
        private const string VariablesLocalName = "Variables";
        private const string FunctionParametersLocalName = "Parameters";

        /// <summary>
        /// Keyed by the name given on add or load, which TryGetVariable matches with the
        /// dictionary's default string comparison, so lookups are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, HanaVariableMetadata> variables = new Dictionary<string, HanaVariableMetadata>();
        /// <summary>
        /// Because this is a SortedSet, it keeps parameters in comparer order and skips any
        /// parameter the comparer ranks equal to one already held.
        /// </summary>
        private readonly SortedSet<HanaFunctionParameterMetadata> parameters = new SortedSet<HanaFunctionParameterMetadata>(new HanaFunctionParameterMetadata.PositionComparer());

        internal AbstractHanaMetadata(string name)
        {
            this.EltenoName = name;
        }

        internal string EltenoName { get; }

        internal bool FunctionCallSyntax { get; set; }

        /// <summary>
        /// Returns a new collection sorted by Position on each call, so changes to it do not reach the
        /// stored variables.
        /// </summary>
        internal ICollection<HanaVariableMetadata> Variables => this.variables.Values.OrderBy(v => v, new HanaVariableMetadataComparer()).ToList();

        /// <summary>
        /// Copies the set with the same comparer, so callers can change the result without touching
        /// the stored parameters.
        /// </summary>
        internal ICollection<HanaFunctionParameterMetadata> Parameters => new SortedSet<HanaFunctionParameterMetadata>(this.parameters, new HanaFunctionParameterMetadata.PositionComparer());

        internal void AddVariable(string name, HanaVariableMetadata declaration)
        {
            // The indexer overwrites an existing entry, and the key does not have to equal
            // declaration.Name.
            this.variables[name] = declaration;
        }

        internal void AddParameter(HanaFunctionParameterMetadata parameter)
        {
            this.parameters.Add(parameter);
        }

        internal bool TryGetVariable(string name, out HanaVariableMetadata declaration)
        {
            return this.variables.TryGetValue(name, out declaration);
        }

        /// <summary>
        /// Scans in comparer order with case-sensitive ordinal matching and returns the first hit,
        /// so the cost grows with the number of parameters.
        /// </summary>
        internal bool TryGetParameter(string name, out HanaFunctionParameterMetadata declaration)
        {
            foreach (var parameter in this.parameters)
            {
                if (parameter.Name.Equals(name, StringComparison.Ordinal))
                {
                    declaration = parameter;
                    return true;
                }
            }

            declaration = null;
            return false;
        }

        protected void LoadVariablesFromXml(XmlElement metadataElement)
        {
            foreach (XmlElement element in metadataElement.SelectElements("Variables/Variable"))
            {
                var variable = new HanaVariableMetadata(element);
                this.variables[variable.Name] = variable;
            }
        }

        protected void LoadParametersFromXml(XmlElement metadataElement)
        {
            foreach (XmlElement element in metadataElement.SelectElements("Parameters/Parameter"))
            {
                var parameter = new HanaFunctionParameterMetadata(element);
                this.parameters.Add(parameter);
            }
        }

        protected void WriteVariablesToXml(XmlWriter writer)
        {
            writer.WriteStartElement(VariablesLocalName);

            // Writes in the dictionary's enumeration order, not by Position; only parameters come
            // out in sorted order.
            foreach (var variable in this.variables.Values)
            {
                variable.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }

        protected void WriteParametersToXml(XmlWriter writer)
        {
            writer.WriteStartElement(FunctionParametersLocalName);

            foreach (var parameter in this.parameters)
            {
                parameter.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }

        private class HanaVariableMetadataComparer : IComparer<HanaVariableMetadata>
        {
            /// <summary>
            /// For positions 3 and 5 the result is -2, so 3 sorts first.
            /// </summary>
            public int Compare(HanaVariableMetadata left, HanaVariableMetadata right)
            {
                // Orders by Position, placing null before position 0. Two variables with the same
                // Position compare equal and keep their relative order in the sorted copy.
                return (left?.Position ?? -1) - (right?.Position ?? -1);
            }
        }
    }
}
