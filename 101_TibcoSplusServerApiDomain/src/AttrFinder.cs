/*
 * Static lookups over an attribute list by the fixed names declared on Attr. Every lookup goes
 * through FindAttr, which returns the first attribute with an exactly matching name, so later
 * duplicates are never seen. The paired Vector and List variants return null when the attribute is
 * absent. When it is present, they cast its value, which throws InvalidCastException if the stored
 * object is of another type. RemoveAttr searches a read-only view the same way, then removes the
 * match from the underlying list.
 */
using System;
using System.Collections.ObjectModel;

namespace Tibco.SplusServer.Api.Domain
{
    public static class AttrFinder
    {
        /// <summary>
        /// Removes the attribute with name {@code name} from the rest result. 
        /// </summary>        
        public static bool RemoveAttr(System.Collections.Generic.List<Attr> attrs, string name)
        {
            bool found = false;
            Attr attr = AttrFinder.FindAttr(attrs.AsReadOnly(), name);
            if (attr != null)
            {
                // Remove takes out only this first matching instance. Other attributes with the
                // same name stay, so each duplicate needs another call.
                found = attrs.Remove(attr);
            }
            return found;
        }

        
        public static Attr FindDimAttr(ReadOnlyCollection<Attr> attrs)
        {
            return FindAttr(attrs, Attr.DIM_ATTRIBUTE);
        }

        /// <summary>
        /// Example: attributes holding .Dim with the vector {3, 2} return that vector, and a list
        /// without .Dim returns null.
        /// </summary>
        public static Vector FindDimAttrVector(ReadOnlyCollection<Attr> attrs)
        {
            Attr dim = FindAttr(attrs, Attr.DIM_ATTRIBUTE);
            if (dim == null)
            {
                return null;
            }
            
            return (Vector)dim.Value;
        }

        public static Attr FindDimnamesAttr(ReadOnlyCollection<Attr> attrs)
        {
            return FindAttr(attrs, Attr.DIMNAMES_ATTRIBUTE);
        }

        public static List FindDimnamesAttrList(ReadOnlyCollection<Attr> attrs)
        {
            Attr dimnames = FindAttr(attrs, Attr.DIMNAMES_ATTRIBUTE);
            if(dimnames == null)
            {
                return null;
            }

            // The value is expected to be a List, the shape AddDimnamesAttribute in
            // AbstractRectangularDataStructure builds.
            return (List)dimnames.Value;
        }

        public static Attr FindLabelAttr(ReadOnlyCollection<Attr> attrs)
        {
            return FindAttr(attrs, Attr.LABEL_ATTRIBUTE);
        }

        public static Vector FindLabelAttrVector(ReadOnlyCollection<Attr> attrs)
        {
            Attr label = FindAttr(attrs, Attr.LABEL_ATTRIBUTE);
            if(label == null)
            {
                return null;
            }

            return (Vector)label.Value;
        }        
        
        public static Attr FindNamesAttr(ReadOnlyCollection<Attr> attrs)
        {
            return FindAttr(attrs, Attr.NAMES_ATTRIBUTE);
        }

        public static Vector FindNamesAttrVector(ReadOnlyCollection<Attr> attrs)
        {
            Attr names = FindAttr(attrs, Attr.NAMES_ATTRIBUTE);
            if(names == null)
            {
                return null;
            }

            return (Vector)names.Value;
        }

        public static Attr FindRowNamesAttr(ReadOnlyCollection<Attr> attrs)
        {
            return FindAttr(attrs, Attr.ROW_NAMES_ATTRIBUTE);
        }

        public static Vector FindRowNamesAttrVector(ReadOnlyCollection<Attr> attrs)
        {
            Attr rowNames = FindAttr(attrs, Attr.ROW_NAMES_ATTRIBUTE);
            if(rowNames == null)
            {
                return null;
            }

            return (Vector)rowNames.Value;
        }

        public static Attr FindTspAttr(ReadOnlyCollection<Attr> attrs)
        {
            return FindAttr(attrs, Attr.TSP_ATTRIBUTE);
        }

        public static Vector FindTspAttrVector(ReadOnlyCollection<Attr> attrs)
        {
            Attr tsp = FindAttr(attrs, Attr.TSP_ATTRIBUTE);
            if(tsp == null)
            {
                return null;
            }

            return (Vector)tsp.Value;
        }
        
        /// <summary>
        /// Finds attribute with a specified name from a list of attributes.
        /// </summary>
        /// <param name="attrs">list of attributes to search from</param>
        /// <param name="key">name of the attribute</param>
        /// <returns>The attribute matching the specified key, otherwise {@code null}</returns>
        private static Attr FindAttr(ReadOnlyCollection<Attr> attrs, String key)
        {
            Attr found = null;
            Attr attr = null;

            // A null collection is treated as empty and yields null.
            if (attrs != null)
            {
                for (int i = 0; i < attrs.Count; i++)
                {
                    attr = attrs[i];
                    // The comparison is ordinal and case-sensitive. An attribute whose Name is
                    // null throws NullReferenceException here, before later entries are checked.
                    if (attr.Name.Equals(key))
                    {
                        found = attr;
                        break;
                    }
                }
            }

            return found;
        }

    }
}
