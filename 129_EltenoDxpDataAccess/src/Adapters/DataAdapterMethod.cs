/*
 * Describes a function exposed by the data source as an immutable value: its name, display text,
 * section, category, result type, argument types and DISTINCT support. Instances are built either
 * from explicit values, where a flat list of value types can be turned into argument types, or
 * from a JsonBundle written by ToJsonBundle. SerializeArgument writes argument types recursively
 * and DeserializeArgument reads them back. The two must agree on the "Type" tags "Value", "Any"
 * and "Variable" and on the keys TypeName and Arguments.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.Access.Adapters
{
    /// <summary>
    /// Represents a function defined by or built into the data source, for example, a stored procedure.
    /// </summary>
    [DataAccessApi]
    [ImmutableObject(true)]
    public sealed class DataAdapterMethod
    {
        internal DataAdapterMethod(string name, string displayName, string description, string section, DataAdapterMethodCategory category, DataValueType resultType, bool supportsDistinct, IReadOnlyList<ArgumentType> argumentTypes)
        {
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.ResultType = resultType;
            this.Category = category;
            this.ArgumentTypes = argumentTypes;
            this.SupportsDistinct = supportsDistinct;
            this.Section = section;
        }

        /// <summary>
        /// GetArgumentTypes turns the params value types into argument types. For example,
        /// (Integer, Real) with variableNumberOfArguments false gives two single arguments, and
        /// with true gives one variable-count argument wrapping both.
        /// </summary>
        internal DataAdapterMethod(string name, string displayName, string description, string section, DataAdapterMethodCategory category, DataValueType resultType, bool variableNumberOfArguments, bool supportsDistinct, params DataValueType[] valueTypes)
            : this(name, displayName, description, section, category, resultType, supportsDistinct, GetArgumentTypes(valueTypes, variableNumberOfArguments))
        {
        }

        /// <summary>
        /// Reads the keys written by ToJsonBundle. ResultType is rebuilt from its type name and
        /// Category is parsed from its enum name, and Enum.Parse throws if that name is unknown.
        /// </summary>
        internal DataAdapterMethod(JsonBundle bundle)
        {
            this.Name = bundle.GetString(nameof(Name));
            this.DisplayName = bundle.GetString(nameof(DisplayName));
            this.Description = bundle.GetString(nameof(Description));
            this.SupportsDistinct = bundle.GetBool(nameof(SupportsDistinct));
            this.Section = bundle.GetString(nameof(Section));
            ResultType = DataValueType.FromTypeName(bundle.GetString(nameof(ResultType)));
            Category = (DataAdapterMethodCategory)Enum.Parse(typeof(DataAdapterMethodCategory), bundle.GetString(nameof(Category)));

            var bundles = bundle.GetBundles(nameof(ArgumentTypes));
            // A missing ArgumentTypes entry yields an empty list rather than null.
            this.ArgumentTypes = bundles == null ? (IReadOnlyList<ArgumentType>)Array.Empty<ArgumentType>() : bundles.Select(DeserializeArgument).ToList();
        }

        /// <summary>
        /// Gets the allowed parameter types for the method.
        /// </summary>
        public IReadOnlyList<ArgumentType> ArgumentTypes { get; }

        /// <summary>
        /// Gets the value indicating whether to use DISTINCT when invoking the method.
        /// </summary>
        public bool SupportsDistinct { get; }

        /// <summary>
        /// Gets the description of the method.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the name to show the end user.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Gets the name of the method.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the <see cref="DataValueType"/> that the method returns.
        /// </summary>
        public DataValueType ResultType { get; }

        /// <summary>
        /// Gets the section that the method belogs to.
        /// </summary>
        public string Section { get; }

        /// <summary>
        /// Gets the method category.
        /// </summary>
        public DataAdapterMethodCategory Category { get; }

        /// <summary>
        /// Gets the method signature as a string.
        /// </summary>
        public override string ToString()
        {
            // Produces the result type, the name, then the arguments in parentheses joined with ",
            // ", prefixed by "DISTINCT " when SupportsDistinct is set; each part uses its own
            // ToString.
            return string.Format("{0} {1}({2}{3})", ResultType, Name,
                SupportsDistinct ? "DISTINCT " : string.Empty,
                string.Join(", ", ArgumentTypes));
        }

        internal JsonBundle ToJsonBundle()
        {
            // ArgumentTypes are stored as a sequence of bundles through SerializeArgument, and
            // Category and ResultType are stored as names, matching what the JsonBundle
            // constructor parses.
            return new JsonBundle
            {
                ["DisplayName"] = DisplayName,
                ["Name"] = Name,
                ["Description"] = Description,
                ["SupportsDistinct"] = SupportsDistinct,
                ["Section"] = Section,
                ["ArgumentTypes"] = ArgumentTypes.Select(SerializeArgument),
                ["Category"] = Category.ToString(),
                ["ResultType"] = ResultType.TypeName
            };
        }

        private static JsonBundle SerializeArgument(ArgumentType argument)
        {
            var bundle = new JsonBundle();
            // The callbacks write the Type tags "Value", "Any" and "Variable" that
            // DeserializeArgument switches on; the variable case recurses over its members.
            argument.Unwrap(
                t =>
                {
                    bundle["Type"] = "Value";
                    bundle["TypeName"] = t.TypeName;
                },
                () =>
                {
                    bundle.Add("Type", "Any");
                },
                t =>
                {
                    bundle["Type"] = "Variable";
                    bundle["Arguments"] = t.Select(SerializeArgument).ToList();
                });
            return bundle;
        }

        private static ArgumentType DeserializeArgument(JsonBundle bundle)
        {
            // An unknown or missing Type falls through the switch to the exception at the end.
            string type = bundle.GetString("Type");
            switch (type)
            {
                case "Any":
                    return ArgumentType.Any;
                case "Value":
                    return ArgumentType.Single(DataValueType.FromTypeName(bundle.GetString("TypeName")));
                case "Variable":
                    var types = new List<SingleArgumentType>();
                    // A missing Arguments list gives a variable-count argument with no members.
                    foreach (var bundleSubType in bundle.GetBundles("Arguments") ?? Array.Empty<JsonBundle>())
                    {
                        // Members of a variable-count argument must deserialize to single
                        // arguments, so a nested "Any" or "Variable" throws.
                        var subType = DeserializeArgument(bundleSubType) as SingleArgumentType;
                        if (subType == null)
                        {
                            throw ExceptionHelper.InvalidOperation("Expected a SingleArgumentType.");
                        }
                        types.Add(subType);
                    }

                    return ArgumentType.VariableCount(types.ToArray());
            }

            throw ExceptionHelper.InvalidOperation("Unexpected argument type: '" + type + "'.");
        }

        private static IReadOnlyList<ArgumentType> GetArgumentTypes(IEnumerable<DataValueType> valueTypes, bool variableNumberOfArguments)
        {
            if (variableNumberOfArguments)
            {
                // All value types go into one variable-count argument, so this branch always
                // returns exactly one element.
                return new ArgumentType[] { ArgumentType.VariableCount(valueTypes.Select(ArgumentType.Single)) };
            }

            return valueTypes.Select(ArgumentType.Single).ToList();
        }
    }
}
