#pragma warning disable 1591 // Missing XML comment for public visible type or member

using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataProperties
{
    /// <summary>
    ///   Collection of named configuration "parameters" (DataFunction parameters).
    /// </summary>
    /// <remarks>
    ///   <para>
    ///     When a DataFunction state is configured (by way of configuration blocks), any
    ///     given "named" data property assignments to primitive objects (of type
    ///     string | bool | int | long | float | double) can be seen as parameter assignments.
    ///     This class represents a parameter assignment collection.
    ///   </para>
    /// </remarks>
    internal class ConfigurationParameterCollection
    {
        /// <summary>
        /// The expression describing a valid parameter name.
        /// </summary>
        private const string ParameterNameRegex = @"^[a-z]+[a-z0-9_]*(\.[a-z]+[a-z0-9_]*)*$";

        /// <summary>
        /// Keys compare case-insensitively under the invariant culture, so "Alpha" and "alpha" name
        /// the same parameter, and a later assignment replaces the earlier one.
        /// </summary>
        private readonly Dictionary<String, Object> parameters;

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ConfigurationParameterCollection" />
        ///   class.
        /// </summary>
        public ConfigurationParameterCollection()
        {
            // The copy constructor below must use the same comparer, or names that differ only by
            // case would become separate entries in the copy.
            parameters = new Dictionary<String, Object>(17, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref = "ConfigurationParameterCollection" />
        ///   class as a shallow copy.
        /// </summary>
        /// <param name = "parameterCollection">
        ///   The parameter collection (which is being copied).
        /// </param>
        public ConfigurationParameterCollection(ConfigurationParameterCollection parameterCollection)
        {
            // A shallow copy: a stored list is shared with the source collection, so changing such
            // a list's contents shows up in both collections.
            parameters = new Dictionary<String, Object>(parameterCollection.parameters, StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        ///   Gets the parameters names.
        /// </summary>
        /// <value>The parameter names.</value>
        public IEnumerable<string> Names
        {
            get { return parameters.Keys; }
        }

        /// <summary>
        ///   Determines whether the specified value is supported as a parameter value.
        /// </summary>
        /// <param name = "type">The type.</param>
        /// <returns>
        ///   <c>true</c> if the specified value is supported; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSupportedType(Type type)
        {
            return IsSupportedSimpleType(type) || IsSupportedListType(type);
        }

        /// <summary>
        /// Determines whether the type is a list type supported by this class.
        /// </summary>
        /// <remarks>
        /// Supported types are any of the read/write list interfaces with a value type
        /// supported by the method <see cref="IsSupportedSimpleType"/>.
        /// </remarks>
        /// <param name="type">The type.</param>
        public static bool IsSupportedListType(Type type)
        {
            // Matching is by the full-name prefix, so only the IList<> interface itself passes;
            // arrays and List<T> have other full names and are rejected here.
            if (!type.FullName.StartsWithOrdinal(typeof(IList<>).FullName))
            {
                return false;
            }

            Type[] typeArgs = type.GetGenericArguments();
            if (typeArgs.Length != 1)
            {
                return false;
            }

            // For example IList<double> passes, while IList<byte[]> fails if byte[] maps to the
            // binary data type.
            return IsSupportedSimpleType(typeArgs[0]);
        }

        /// <summary>
        /// Determines whether the type is a single type supported by this class.
        /// </summary>
        /// <remarks>
        /// Supported types are the data types other than the undefined and the binary data type.
        /// </remarks>
        /// <param name="type">The type.</param>
        public static bool IsSupportedSimpleType(Type type)
        {
            DataType dataType = DataType.ToDataType(type);
            return (dataType != DataType.Undefined && dataType != DataType.Binary);
        }

        /// <summary>
        /// Copies another parameters into this collection. Any parameter naming conflits are resolved
        /// in favor of the other parameter collection.
        /// </summary>
        /// <param name="parameterCollection">The other parameter collection.</param>
        public void AddRange(ConfigurationParameterCollection parameterCollection)
        {
            // Later entries overwrite existing ones, so on a name clash the incoming collection
            // wins. Names are not validated again on this path.
            foreach (KeyValuePair<String, Object> Item in parameterCollection.parameters)
            {
                parameters[Item.Key] = Item.Value;
            }
        }

        /// <summary>
        ///   Sets a parameter value.
        /// </summary>
        /// <param name = "parameterName">The parameter name.</param>
        /// <param name = "value">The parameter value.</param>
        public void SetValue(string parameterName, object value)
        {
            // The name is checked before the value, so a call where both are invalid reports the
            // name.
            ValidateParameterNameArgument("parameterName", parameterName);

            ValidateParameterValueArgument("value", value);

            parameters[parameterName] = value;
        }

        /// <summary>
        ///   Determines if a given parameter exists.
        /// </summary>
        /// <param name = "parameterName">The name of the parameter</param>
        /// <returns>
        ///   <c>true</c> if the parameter exists; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsParameter(string parameterName)
        {
            return parameters.ContainsKey(parameterName);
        }

        /// <summary>
        ///   Attempts to get a parameter value.
        /// </summary>
        /// <param name = "parameterName">The name of the parameter.</param>
        /// <param name = "value">
        ///   Receives the parameter value (if this method returns <c>true</c>).
        /// </param>
        /// <returns>
        ///   <c>true</c> if the return parameter value is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetParameterValue(string parameterName, out object value)
        {
            return parameters.TryGetValue(parameterName, out value);
        }

        /// <summary>
        ///   Attempts to get a parameter value.
        /// </summary>
        /// <remarks>
        ///   The result value is converted (if conversion is possible) to a value of the specified
        ///   type. The supported cases are:
        ///   <li>
        ///     The parameter often provided as a string by DataFunction host applications. A
        ///     parameter of this type is directly converted into the requested type using
        ///     invariant culture rules.
        ///   </li>
        ///   <li>
        ///     When the requested type is the same as the assigned value, the assigned value is
        ///     returned.
        ///   </li>
        ///   <li>
        ///     The parameter is assigned a list (typically a list where the generic element type
        ///     is string), and the request parameter type is a supported list type (like
        ///     IList{double}). In this case each element will be converted (or verified if such
        ///     is possible) and the result is returned.
        ///   </li>
        /// </remarks>
        /// <param name = "parameterName">The name of the parameter.</param>
        /// <param name = "type">The return parameter value type.</param>
        /// <param name = "value">
        ///   Receives the parameter value (if this method returns <c>true</c>).
        /// </param>
        /// <returns>
        ///   <c>true</c> if the return parameter value is valid; otherwise, <c>false</c>.
        /// </returns>
        public bool TryGetParameterValue(string parameterName, Type type, out object value)
        {
            // Set first so that every false return leaves value null.
            value = null;

            // We always assume the parameter is assigned the type or a string ... or a
            // list of such types
            object assignedValue;
            if (TryGetParameterValue(parameterName, out assignedValue))
            {
                // A stored value is never null, because SetValue rejects null, so GetType cannot
                // fail on a value set that way.
                Type assignedType = assignedValue.GetType();

                // Direct match. Note that this covers the case where the parameter is
                // requested as a string
                if (type.IsAssignableFrom(assignedType))
                {
                    value = assignedValue;
                    return true;
                }

                string stringValue = assignedValue as string;

                // When the assigned value is single string instance, convert this to a
                // list of strings. This allows data function parameters such as named "paths"
                // to be converted transparently to the requested list type, when provided
                // with a string value.
                IList<string> stringList = assignedValue as IList<string>;

                // List requests are handled before single values, so a single stored string turns
                // into a one-element list, for example "a" becomes {"a"}.
                if (IsSupportedListType(type))
                {
                    Type elementType = type.GetGenericArguments()[0];

                    // GetGenericArguments never returns a null element, so this branch does not
                    // happen in practice.
                    if (elementType == null)
                    {
                        return false;
                    }

                    if (stringList == null)
                    {
                        if (stringValue == null)
                        {
                            return false;
                        }

                        stringList = new string[] {stringValue};
                    }

                    // One element that fails to parse makes the whole list fail, and no partial
                    // list is returned.
                    return TryConvertStringList(stringList, elementType, out value);
                }
                else
                {
                    if (stringValue == null)
                    {
                        // A list with zero entries, or with two or more, cannot serve as a single
                        // value.
                        if (stringList == null || stringList.Count != 1)
                        {
                            // Conversion not supported
                            return false;
                        }

                        // Single-value configuration parameters may be assigned a list of strings
                        stringValue = stringList[0];
                    }

                    // Parsing uses invariant rules, so "1.5" gives 1.5 as a double whatever the
                    // current culture.
                    return TryConvertString(stringValue, type, out value);
                }
            }

            return false;
        }

        /// <summary>
        ///   Attempts to get a parameter value in its statically specified type.
        /// </summary>
        /// <typeparam name = "T">The parameter type.</typeparam>
        /// <param name = "parameterName">The name of the parameter.</param>
        /// <param name = "value">The parameter value.</param>
        /// <returns><c>true</c> iff the parameter value is valid</returns>
        public bool TryGetParameterValue<T>(string parameterName, out T value)
        {
            // On failure the caller gets default(T), for example 0 for int or null for a reference
            // type.
            value = default(T);

            object assignedValue;

            if (TryGetParameterValue(parameterName, typeof (T), out assignedValue))
            {
                // The cast is valid because the non-generic overload returned true for typeof(T).
                // Either the value was assignable, or the formatter produced that type.
                value = (T) assignedValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Assigns suitable values from this parameter collection to the provided data properties.
        /// </summary>
        /// <param name="dataPropertyContainer">The target data property container.</param>
        public void AssignToDataProperties(DataPropertyContainer dataPropertyContainer)
        {
            // Names with no matching property, and values that fail to convert, are skipped
            // without error.
            foreach (string parameterName in Names)
            {
                DataProperty property;
                object parameterValue;

                if (dataPropertyContainer.TryGetDataProperty(parameterName, out property) &&
                    TryGetParameterValue(parameterName, GetDataPropertyValueType(property), out parameterValue))
                {
                    try
                    {
                        // The ArgumentException catch covers only this call. Exceptions of other
                        // types still propagate and stop the loop.
                        dataPropertyContainer.SetProperty(parameterName, parameterValue);
                    }
                    catch (ArgumentException)
                    {
                        // Values rejected by the property are ignored
                    }
                }
            }
        }

        /// <summary>
        /// Validate parameter name.
        /// </summary>
        /// <param name="argumentName">The argument name.</param>
        /// <param name="argument">The parameter value.</param>
        [DoNotUseOutsideAssembly]
        internal static void ValidateParameterNameArgument(string argumentName, string argument)
        {
            // Each dot-separated segment must begin with a letter and then use only letters,
            // digits or underscores. "a.b_1" passes; "1a", "a..b" and "_a" fail. A null argument
            // makes Regex.IsMatch throw ArgumentNullException instead of an error from this
            // method.
            if (!Regex.IsMatch(argument, ParameterNameRegex, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                throw ExceptionHelper.Argument("Parameter " + argumentName + " assigned value of unexpected format: " + argument);
            }
        }

        /// <summary>
        /// Validates parameter values.
        /// </summary>
        /// <param name="argumentName">The name of the argument.</param>
        /// <param name="argument">The argument.</param>
        [DoNotUseOutsideAssembly]
        internal static void ValidateParameterValueArgument(string argumentName, object argument)
        {
            // Only a single string value or a list of strings is supported per parameter.
            if (!(argument is String || argument is IList<string>))
            {
                // A null argument is reported with an empty value in the message text.
                throw ExceptionHelper.Argument("Parameter " + argumentName +
                                               " assigned value of unexpected type: " + (argument != null ? argument.ToString() : null));
            }
        }

        /// <summary>
        /// Writes one "name = value;" line for each parameter, in dictionary enumeration order.
        /// </summary>
        internal void WriteAsConfigurationBlockAssignmentStatements(TextWriter textWriter)
        {
            foreach (KeyValuePair<String, Object> Item in parameters)
            {
                textWriter.Write(Item.Key);
                textWriter.Write(" = ");
                WriteAsConfigurationBlockAssignmentValue(textWriter, Item.Value);
                textWriter.WriteLine(";");
            }
        }

        private static Type GetDataPropertyValueType(DataProperty dataProperty)
        {
            if (!dataProperty.IsListValued)
            {
                return dataProperty.ValueType;
            }

            // Gives IList<T>, which is the form IsSupportedListType accepts.
            return typeof (IList<>).MakeGenericType(new Type[] {dataProperty.ValueType});
        }

        private static bool TryConvertString(string s, Type type, out object value)
        {
            DataType dataType = DataType.ToDataType(type);

            if (dataType == DataType.Undefined || dataType == DataType.Binary)
            {
                value = null;
                return false;
            }

            return dataType.InvariantFormatter.TryParse(s, out value);
        }

        private static bool TryConvertStringList(IList<string> stringList, Type type, out object value)
        {
            DataType dataType = DataType.ToDataType(type);

            if (dataType == DataType.Undefined || dataType == DataType.Binary)
            {
                value = null;
                return false;
            }

            // The list is created with its size set ahead of time, so items are assigned by index
            // rather than appended.
            System.Collections.IList list = dataType.CreateNonPagableList(stringList.Count);

            for (int i = 0; i < stringList.Count; i++)
            {
                object itemValue;

                if (dataType.InvariantFormatter.TryParse(stringList[i], out itemValue))
                {
                    list[i] = itemValue;
                }
                else
                {
                    value = null;
                    return false;
                }
            }

            value = list;
            return true;
        }

        private void WriteAsConfigurationBlockAssignmentValue(TextWriter textWriter, Object value)
        {
            // A string is not an IList, so it goes to the quoted scalar branch below.
            System.Collections.IList list = value as System.Collections.IList;

            if (list != null)
            {
                // Used so that ", " goes between items but not before the first one.
                bool gotAnyValue = false;

                textWriter.Write('{');

                foreach (Object listEntryValue in list)
                {
                    if (gotAnyValue)
                    {
                        textWriter.Write(", ");
                    }
                    else
                    {
                        gotAnyValue = true;
                    }

                    // Recursive call (but only for a single "nested array" level)
                    WriteAsConfigurationBlockAssignmentValue(textWriter, listEntryValue);
                }

                textWriter.Write('}');
            }
            else
            {
                // Scalars are always written as quoted strings, even numbers. For example 5 is
                // written as "5".
                textWriter.Write('"');

                // Backslashes are escaped before quotes. Doing it the other way would double the
                // backslash that was just added in front of each quote. So a\"b is written as
                // a\\\"b.
                string s = value.ToString()
                                .ReplaceOrdinal("\\", "\\\\");
                s = s.ReplaceOrdinal("\"", "\\\"");

                textWriter.Write(s);
                textWriter.Write('"');
            }
        }
    }
}
