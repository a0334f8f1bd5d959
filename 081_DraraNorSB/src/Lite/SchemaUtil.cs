/*
 * Turns schema XML into Schema objects. FromXmlString parses the text into an XmlDocument and
 * hands its root to FromXml. FromXml checks the root, walks its <field> children, and resolves
 * each type tag through ResolveType. It then builds each field's CompleteDataType with
 * subTypeFromType. That method recurses back into FromXml for nested tuple and function schemas,
 * and into subTypeFromXml for list element and function return types, so types can nest to any
 * depth. Every rejected input ends in a DraraNorException.
 */
using DraraNor.SB.Lite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using static DraraNor.SB.Schema;

namespace DraraNor.SB.Lite
{
    /// <summary>
    /// Utility class containing methods that are porting-specific.  The porter is responsible for
    /// writing all these methods.
    /// </summary>
    [ManualPort]
    static class SchemaUtil
    {
        /// <summary>
        /// Create a Schema from an XML fragment.  This function is used by SchemaCache
        /// to deseerialize a schema from its XML representation.
        /// </summary>
        /// <param name="input">XML fragment describing a schema</param>
        /// <returns>Schema produced from XML input</returns>
        public static Schema FromXmlString(String input)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the input
            // refers to.
            doc.XmlResolver = null;
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            {
                try
                {
                    doc.Load(ms);
                }
                catch (System.Xml.XmlException xe)
                {
                    // Parse failures are rethrown as DraraNorException, with the original
                    // XmlException kept as the inner exception.
                    throw new DraraNorException("Xml parsing error",xe);
                }
                System.Xml.XmlElement root = doc.DocumentElement;
                return FromXml(root);
            }
        }

        /// <summary>
        /// Create a Schema from an XML element.  
        /// The element's name should be "schema".
        /// </summary>
        /// <param name="element">XML element containing schema description</param>
        /// <exception cref="DraraNorException">on malformed schema XML</exception>
        public static Schema FromXml(System.Xml.XmlElement element)
        {
            if (element.Name != "schema")
            {
                throw new DraraNorException("Expected <schema> but got <" + element.Name + ">");
            }
            // The name attribute is optional, so schema_name is null when it is absent, and the
            // Schema is built with that null name.
            String schema_name = element.Attributes["name"]?.Value;
            // A missing or empty name is accepted, because IsCIndentifier returns false for those,
            // but the second test lets them pass. A value such as "a b" fails both tests and
            // throws.
            if (!IsCIndentifier(schema_name) && !String.IsNullOrEmpty(schema_name))
            {
                throw new DraraNorException("Illegal DraraNor identifier: " + schema_name);
            }
            HashSet<string> seen = new HashSet<string>();
            List<Field> fields = new List<Field>();
            // Non-element nodes such as text and comments are skipped, and so are elements not
            // named field. Unknown tags are therefore ignored rather than rejected.
            foreach (System.Xml.XmlNode child in element.ChildNodes)
            {
                if (child.NodeType != System.Xml.XmlNodeType.Element)
                    continue;
                System.Xml.XmlElement x_child = child as System.Xml.XmlElement;
                if (x_child.Name != "field")
                    continue;

                String field_name = ReqAttrib(x_child, "name");
                String field_type = ReqAttrib(x_child, "type");
                if (!IsCIndentifier(field_name))
                {
                    throw new DraraNorException("Illegal DraraNor identifier: " + field_name);
                }
                // The HashSet uses the default ordinal comparison, so "a" and "A" count as
                // different names and are both accepted.
                if (seen.Contains(field_name))
                {
                    throw new DraraNorException("Schema has multiple fields named " + field_name);
                }
                seen.Add(field_name);
                // An unknown type tag throws here, before any size or subtype checks run.
                DataType type = ResolveType(field_type);

                // Validate that the specified size agrees with the
                // size implied by the data type tag.
                if (!DataType.STRING.Equals(type))
                {
                    // If the size attribute is not present, then the value will
                    // be null
                    Nullable<int> xml_size = IntAtrrib(x_child, "size");
                    // This check applies to every type except string. A size attribute that is
                    // present must equal type.GetSize(). A non-numeric size has already thrown
                    // inside IntAtrrib, and an absent size skips the check.
                    if (xml_size != null && (int)xml_size != type.GetSize())
                    {
                        throw new DraraNorException("Field type " + field_type +
                            " should have size " + type.GetSize() + " but " +
                            xml_size + " was specified");
                    }
                }

                // "Field" becomes the opening word of any subtype error message, for example
                // "Field type tuple must have a child schema".
                CompleteDataType ctype = subTypeFromType(type, x_child, "Field");
                fields.Add(new Field(field_name, ctype));
            }
            return new Schema(schema_name, fields.ToArray());
        }



        /// <summary>
        /// The match is exact and case-sensitive, so "Int" or " int" falls to the default case and
        /// throws.
        /// </summary>
        private static DataType ResolveType(String field_type)
        {
            switch (field_type)
            {
                case "int": return DataType.INT;
                case "double": return DataType.DOUBLE;
                case "string": return DataType.STRING;
                case "bool": return DataType.BOOL;
                case "timestamp": return DataType.TIMESTAMP;
                case "long": return DataType.LONG;
                case "blob": return DataType.BLOB;
                case "tuple": return DataType.TUPLE;
                case "list": return DataType.LIST;
                case "capture": return DataType.CAPTURE;
                case "function": return DataType.FUNCTION;
                default: throw new DraraNorException("Unknown field type \"" + field_type + "\"");
            }
        }

        /// <summary>
        /// Reads the type attribute of an element-type or return element and builds its complete
        /// type. Nesting such as a list of lists works through the recursion into subTypeFromType.
        /// </summary>
        private static CompleteDataType subTypeFromXml(System.Xml.XmlElement child, String expected_tag, String word)
        {
            String type_str = ReqAttrib(child, "type");
            return subTypeFromType(ResolveType(type_str), child, word);
        }

        private static CompleteDataType subTypeFromType(DataType type, System.Xml.XmlElement child, String word)
        {
            // The seven scalar tags need no child XML. Tuple, list, capture and function each
            // demand their own child element or attribute.
            switch (type.EnumValue)
            {
                case DataType.EnumVal.INT:
                case DataType.EnumVal.DOUBLE:
                case DataType.EnumVal.STRING:
                case DataType.EnumVal.TIMESTAMP:
                case DataType.EnumVal.BOOL:
                case DataType.EnumVal.LONG:
                case DataType.EnumVal.BLOB:
                    return CompleteDataType.ForSimpleType(type);
                case DataType.EnumVal.TUPLE:
                    // A tuple needs exactly one direct <schema> child. FromXml parses that child
                    // with the same rules as the top level, including the duplicate-name check
                    // within that nested schema.
                    System.Xml.XmlElement tuple_schema = xmlChildElement(child, "schema");
                    if (tuple_schema == null)
                    {
                        throw new DraraNorException(word + " type tuple must have a child schema");
                    }
                    return CompleteDataType.ForTuple(FromXml(tuple_schema));
                case DataType.EnumVal.LIST:
                    System.Xml.XmlElement element_type = xmlChildElement(child, "element-type");
                    if (element_type == null)
                    {
                        throw new DraraNorException(word + " type list must have a child element-type");
                    }
                    CompleteDataType elem = subTypeFromXml(element_type, "element-type", "Element");
                    return CompleteDataType.ForList(elem);
                case DataType.EnumVal.CAPTURE:
                    // A capture is identified only by its type-name attribute. An absent or empty
                    // value throws.
                    System.Xml.XmlAttribute type_name = child.Attributes["type-name"];
                    if (type_name == null || String.IsNullOrEmpty(type_name.Value))
                    {
                        throw new DraraNorException(word + " type capture must have a type-name");
                    }
                    return CompleteDataType.ForCapture(type_name.Value);
                case DataType.EnumVal.FUNCTION:
                    // The return type is resolved before the schema child, so a function lacking
                    // both reports the missing return first.
                    System.Xml.XmlElement rel_return_type = xmlChildElement(child, "return");
                    if (rel_return_type == null)
                    {
                        throw new DraraNorException(word + " type function must have a return type");
                    }
                    CompleteDataType function_return_type = subTypeFromXml(rel_return_type, "return", "Return");
                    System.Xml.XmlElement function_rel_type = xmlChildElement(child, "schema");
                    if (function_rel_type == null)
                    {
                        throw new DraraNorException(word + " type function must have a child schema");
                    }
                    return CompleteDataType.ForFunction(FromXml(function_rel_type), function_return_type);
                // UNDEFINED, or any other enum value without a case, throws.
                case DataType.EnumVal.UNDEFINED:
                default:
                    throw new DraraNorException("Undefined type");
            }
        }
        /// <summary>
        /// Only an absent attribute throws. An empty value such as name="" is returned as an empty
        /// string and left for the caller to judge.
        /// </summary>
        private static String ReqAttrib(System.Xml.XmlNode node, String name)
        {
            System.Xml.XmlAttribute attrib = node.Attributes[name];
            if (attrib == null)
            {
                throw new DraraNorException("<" + node.Name + "> lacks required attribute \"" + name + "\"");
            }
            return attrib.Value;
        }
        /// <summary>
        /// Returns null when the attribute is absent. Otherwise the value must parse with
        /// Int32.TryParse: "8" gives 8, while "8.0" or "0x8" throws. The error message names the
        /// element, not the attribute.
        /// </summary>
        private static Nullable<int> IntAtrrib(System.Xml.XmlNode node, String name)
        {
            System.Xml.XmlAttribute attrib = node.Attributes[name];
            if (attrib != null)
            {
                
                int val;
                if (Int32.TryParse(attrib.Value, out val))
                {
                    return val;
                }
                throw new DraraNorException("Invalid format for " + node.Name + "=" + attrib.Value);
            }
            return null;
        }

        /// <summary>
        /// Searches direct children only. Zero matches throws, and so do two matches, such as two
        /// &lt;schema&gt; children. When it returns, the result is the single matching element.
        /// </summary>
        private static System.Xml.XmlElement xmlChildElement(System.Xml.XmlNode parent, String name)
        {
            System.Xml.XmlElement element = null;
            foreach (System.Xml.XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType != System.Xml.XmlNodeType.Element ||
                    child.Name != name)
                    continue;
                if (element != null)
                {
                    throw new DraraNorException("element <" + parent.Name +
                        "> has > 1 child element: <" + name + "> expecting only 1");
                }
                element = (System.Xml.XmlElement)child;
            }
            if (element == null)
            {
                throw new DraraNorException("element <" + parent.Name +
                        "> lacks required child element: <" + name + ">");
            }
            return element;
        }

        /// <summary>
        /// Null or empty text is rejected. Text starting with '#' is accepted only if the rest is a
        /// quoted string literal, so #"abc" passes. Anything else must match the identifier
        /// pattern: "a.b:c" and "_x1" pass, while "1a" and "a-b" fail.
        /// </summary>
        internal static bool IsCIndentifier(String text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            // special case #"stuff" so hashstrings pass.
            else if (text[0] == '#')
            {
                return IsStringLiteral(text.Substring(1));
            }
            else
            {
                return identifier.IsMatch(text);
            }
        }

        /// <summary>
        /// Accepts text wrapped in double quotes whose inner characters contain no bare quote
        /// marks. A backslash may escape only a backslash, a double quote or a single quote.
        /// </summary>
        internal static bool IsStringLiteral(String text)
        {
            if (text.Length < 2)
            {
                return false; // Too short to conatain two quotation marks.
            }
            if (text[0] != '"' || text[text.Length - 1] != '"')
            {
                return false; // Lacks quotation marks as beginning and end.
            }
            bool saw_escape = false;
            // The loop skips the two outer quotes. A backslash just before the closing quote
            // leaves saw_escape set, so text made of a quote, a backslash and a quote is rejected
            // by the final check.
            for (int i = 1; i < text.Length - 1; ++i)
            {
                char c = text[i];
                // The character after a backslash is checked against the allowed set. For example,
                // \" or \\ continues the scan, while \n returns false immediately.
                if (saw_escape)
                {
                    // only a few escaped characters are allowed to start with backslash
                    switch (c)
                    {
                        case '\\':
                        case '"':
                        case '\'':
                            break;
                        default:
                            return false; // unexpected escape character
                    }
                    saw_escape = false;
                }
                else
                {
                    if (c == '\\')
                    {
                        // start of escape
                        saw_escape = true;
                        continue;
                    }
                    else if (c == '"' || c == '\'')
                    {
                        // naked quotes inside quoted string are not allowed
                        return false;
                    }
                }
            }
            // text that has escape but with nothing after it.
            return !saw_escape;
        }

        /// <summary>
        /// The pattern is built and compiled once and shared by every call. An identifier must
        /// start with a letter or underscore and may continue with letters, digits, underscores,
        /// dots and colons.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex identifier =
            new System.Text.RegularExpressions.Regex(
                @"^[a-zA-Z_][a-zA-Z0-9_.:]*$",
                System.Text.RegularExpressions.RegexOptions.Compiled
            );
    }
}
