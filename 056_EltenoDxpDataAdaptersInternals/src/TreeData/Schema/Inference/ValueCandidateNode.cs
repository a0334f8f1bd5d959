using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.DataTree.Adapter.Json.NET;
using Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Immutable;

namespace Elteno.Dxp.Data.Adapters.Internals.TreeData.Schema.Inference
{
    /// <summary>
    /// A value candidate node representing a column in a table.
    /// </summary>
    internal class ValueCandidateNode : CandidateNode
    {
        public ValueCandidateNode(string name)
        {
            this.Name = name;
            this.CandidateTypes = new HashSet<JTokenType>();
        }

        /// <summary>
        /// The local value candidates for that node.
        /// </summary>
        public HashSet<JTokenType> CandidateTypes { get; }

        /// <summary>
        /// Renders this candidate node to a value node, whose type is:
        /// 1. string if it contains any string values,
        /// 2. floating point number if it contains any floating point numbers,
        /// 3. integer if it contains any integers,
        /// 4. date if it contains any date values,
        /// 5. time if it contains any time span values,
        /// and string otherwise.
        /// </summary>
        public override TreeNode Render(List<ListNode> tables)
        {
            var node = new ValueNode
            {
                Name = Name,
                DisplayName = Name,
                Type = DataValueType.String
            };
            // String outranks every other type, so a field that holds 1 in one sample and "a" in
            // another becomes a string, and a mix of 1 and 1.5 becomes a double.
            if (CandidateTypes.Any(t => t == JTokenType.String))
            {
                node.Type = DataValueType.String;
            }
            else if (CandidateTypes.Any(t => t == JTokenType.Float))
            {
                node.Type = DataValueType.Double;
            }
            else if (CandidateTypes.Any(t => t == JTokenType.Integer))
            {
                node.Type = DataValueType.Int;
            }
            else if (CandidateTypes.Any(t => t == JTokenType.Date))
            {
                node.Type = DataValueType.Date;
            }
            else if (CandidateTypes.Any(t => t == JTokenType.TimeSpan))
            {
                node.Type = DataValueType.Time;
            }
            return node;
        }
    }
}
