/*
 * Expands a Redshift nested type string into one RedshiftBaseDataType for each scalar leaf, each
 * carrying the RedshiftPath that leads to it from the base column. The private recursive
 * ParseRedshiftType peels "array<...>" by retyping the current path node as Array, and splits
 * "struct<...>" into name:type attributes, recursing with a child Attribute node for each one. Any
 * other string becomes a leaf. Tag checks are case-sensitive prefix tests on lowercase "array<"
 * and "struct<", and stripping always removes the final character as the closing ">".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Redshift.Types
{
    internal class RedshiftDataTypeParser
    {
        #region ParseRedshiftType

        public static IEnumerable<RedshiftBaseDataType> ParseRedshiftType(string redshiftType, string baseColumnName)
        {
            // The base column becomes a root Attribute node with no parent.
            return ParseRedshiftType(redshiftType, new RedshiftPath(baseColumnName, IdentifierType.Attribute));
        }

        public static IDictionary<string, string> GetStructAttributes(string dataType)
        {
            var map = new Dictionary<string, string>();

            // To support an empty struct, just return an empty dictionary.
            var structAttributesString = StripStructTag(dataType);
            while (!string.IsNullOrEmpty(structAttributesString))
            {
                // The key is the text before the first colon, and the value runs up to the next
                // top-level comma. For "a:int,b:array<int>" this gives a→int and then the tail
                // "b:array<int>". A repeated key keeps its last value, and text with no colon
                // throws when index [1] is read.
                var key = (structAttributesString.Split(new[] { ':' }, 2))[0];
                var (value, tail) = SplitAtCommaNotInsideTag((structAttributesString.Split(new[] { ':' }, 2))[1]);

                map[key] = value;
                structAttributesString = tail;
            }

            return map;
        }

        /// <summary>
        /// Splits from the left at first comma outside angle brackets and parentheses.
        /// </summary>
        public static (string, string) SplitAtCommaNotInsideTag(string str)
        {
            // Angle brackets and parentheses are counted, so a comma inside a nested struct or array does not
            // split. For example, "a:int,b:struct<x:int,y:int>" splits into "a:int" and
            // "b:struct<x:int,y:int>".
            var parenthesCount = 0;
            for (var i = 0; i < str.Length; i++)
            {
                var @char = str[i];
                if (@char == ',' && parenthesCount == 0) {
                    return (str.Substring(0, i).Trim(), str.Substring(i + 1).Trim());
                }

                if (@char == '<' || @char == '(')
                {
                    parenthesCount++;
                }
                if (@char == '>' || @char == ')')
                {
                    parenthesCount--;
                }
            }

            // With no top-level comma, the whole trimmed string is returned with an empty tail,
            // which ends the loop in GetStructAttributes.
            return (str.Trim(), string.Empty);
        }

        public static string StripStructTag(string structDataType)
        {
            return StripTag(structDataType, "struct");
        }

        public static string StripArrayTag(string arrayDataType)
        {
            return StripTag(arrayDataType, "array");
        }

        public static string StripTag(string dataType, string tag)
        {
            // Removes tag plus "<" from the front and one character from the end: "array<int>" has
            // length 10, 10 − 7 leaves 3 characters, "int". The tag text itself is not checked.
            return dataType.Substring((tag + "<").Length, dataType.Length - (tag + "<>").Length);
        }

        public static bool IsNested(string dataType)
        {
            return IsArray(dataType) || IsStruct(dataType);
        }

        public static bool IsArray(string dataType)
        {
            return dataType.StartsWith("array<", StringComparison.InvariantCulture);
        }

        public static bool IsStruct(string dataType)
        {
            return dataType.StartsWith("struct<", StringComparison.InvariantCulture);
        }

        private static IEnumerable<RedshiftBaseDataType> ParseRedshiftType(string redshiftType, RedshiftPath path)
        {
            if (IsArray(redshiftType))
            {
                // The identifier and parent stay the same and only the type changes, so for column
                // c, "array<array<int>>" ends in a single c node typed Array.
                var newPath = new RedshiftPath(path.Identifier, IdentifierType.Array, path.Parent);
                foreach (var redshiftBaseDataType in ParseRedshiftType(StripArrayTag(redshiftType), newPath))
                {
                    yield return redshiftBaseDataType;
                }
            }
            else if (IsStruct(redshiftType))
            {
                var structAttributes = GetStructAttributes(redshiftType);
                foreach (var structAttribute in structAttributes)
                {
                    // Each attribute adds a child node below the current path, so column c of type
                    // "struct<x:int>" yields an int leaf at path c → x.
                    var newPath = new RedshiftPath(structAttribute.Key, IdentifierType.Attribute, path);
                    foreach (var redshiftBaseDataType in ParseRedshiftType(structAttribute.Value, newPath))
                    {
                        yield return redshiftBaseDataType;
                    }
                }
            }
            else
            {
                yield return new RedshiftBaseDataType(redshiftType, path);
            }
        }

        #endregion ParseRedshiftType
    }
}
