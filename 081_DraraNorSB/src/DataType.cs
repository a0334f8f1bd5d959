using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace DraraNor.SB
{

    /// <summary>
    /// This class contains static data and method members to aid users and to
    /// provide backing data for remaining classes in the ccl.sb package
    /// (for managing schemas and tuples).
    /// <para>
    /// Simple data types are defined as INT, DOUBLE, STRING, TIMESTAMP,
    /// BOOL, and LONG, DataType objects (singletons) are here returned on calls
    /// to GetDataType(name).
    /// </para><para>
    /// "Complex" data types making up a valid schema object, such as TUPLE or
    /// LIST, must also DataType objects representing types that are not singletons
    /// (since some have nested element types that have to be specified.
    /// </para>
    /// </summary>
    ///
    public sealed class DataType
    {
        /// <summary>
        /// The numbers double as hash codes for DataType. Changing them changes every
        /// CompleteDataType hash built from them.
        /// </summary>
        public enum EnumVal
        {
            UNDEFINED = 0, 
            INT = 7,
            DOUBLE = 8,
            STRING = 10,
            TIMESTAMP = 11,
            BOOL = 12,
            LONG = 13,
            BLOB = 14,
            TUPLE = 15,
            LIST = 16,
            CAPTURE = 17,
            FUNCTION = 18,
        };
        

        /// <summary>
        /// This is the data type id used for BOOL.
        /// </summary>
        internal static readonly DataType BOOLTYPE = new DataType("bool", 4, EnumVal.BOOL, "boolean");

        /// <summary>
        /// This is the data type id used for INT.
        /// </summary>
        internal static readonly DataType INTTYPE = new DataType("int", 4, EnumVal.INT);

        /// <summary>
        /// This is the data type id used for LONG.
        /// </summary>
        internal static readonly DataType LONGTYPE = new DataType("long", 8, EnumVal.LONG);

        /// <summary>
        /// This is the data type id used for DOUBLE.
        /// </summary>
        internal static readonly DataType DOUBLETYPE = new DataType("double", 8, EnumVal.DOUBLE);

        /// <summary>
        /// This is the data type id used for STRING.
        /// </summary>
        internal static readonly DataType STRINGTYPE = new DataType("string", 
                CompleteDataType.VARIABLE_SIZE, EnumVal.STRING);

        /// <summary>
        /// This is the data type id used for TIMESTAMP.
        /// </summary>
        internal static readonly DataType TIMESTAMPTYPE = new DataType("timestamp", 8, EnumVal.TIMESTAMP);

        /// <summary>
        /// This is the data type id used for BLOB.
        /// </summary>
        internal static readonly DataType BLOBTYPE = new DataType("blob", CompleteDataType.VARIABLE_SIZE, EnumVal.BLOB);

        /// <summary>
        /// This is the data type id used for TUPLE.
        /// </summary>
        internal static readonly DataType TUPLETYPE = new DataType("tuple", CompleteDataType.VARIABLE_SIZE, EnumVal.TUPLE);

        /// <summary>
        /// This is the data type id used for LIST.
        /// </summary>
        internal static readonly DataType LISTTYPE = new DataType("list", CompleteDataType.VARIABLE_SIZE, EnumVal.LIST);

        /// <summary>
        /// This is the data type id used for CAPTURE.
        /// </summary>
        internal static readonly DataType CAPTURETYPE = new DataType("capture", CompleteDataType.VARIABLE_SIZE, EnumVal.CAPTURE);

        /// <summary>
        /// This is the data type id used for FUNCTION.
        /// </summary>
        internal static readonly DataType FUNCTIONTYPE = new DataType("function", CompleteDataType.VARIABLE_SIZE, EnumVal.FUNCTION);


        /// <summary>
        /// This is a map from type name to DataType singleton refs.
        /// </summary>
        internal static readonly Dictionary<string,DataType> _allTypes = new Dictionary<string,DataType>();

        /// <summary>
        /// This is a static Type that allows us to do runtime type checks later on. 
        /// </summary>
        private static readonly Type IListType;


        /// <summary>
        /// The registry is filled once here. FinishedRegistering in DataTypeRegistry checks every
        /// key in this table, so a type added above must be added here too.
        /// </summary>
        static DataType()
        {
            _allTypes[BOOLTYPE._sName] = BOOLTYPE;
            _allTypes[INTTYPE._sName] = INTTYPE;
            _allTypes[LONGTYPE._sName] = LONGTYPE;
            _allTypes[DOUBLETYPE._sName] = DOUBLETYPE;
            _allTypes[STRINGTYPE._sName] = STRINGTYPE;
            _allTypes[TIMESTAMPTYPE._sName] = TIMESTAMPTYPE;
            _allTypes[BLOBTYPE._sName] = BLOBTYPE;
            _allTypes[TUPLETYPE._sName] = TUPLETYPE;
            _allTypes[LISTTYPE._sName] = LISTTYPE;
            _allTypes[CAPTURETYPE._sName] = CAPTURETYPE;
            _allTypes[FUNCTIONTYPE._sName] = FUNCTIONTYPE;

            // This is the open generic IList<T> definition, used by ForType to recognise list
            // values.
            IListType = System.Type.GetType("System.Collections.Generic.IList`1");
		}


        /// <summary>
        /// Returns a singleton representing the ccl.sb.DataType.  These singletons
		/// for simple data types are equal in identity (not merely equals) to the
		/// static final members of this class, e.g.: INT, DOUBLE, STRING, TIMESTAMP, BOOL, BLOB
		/// <para>
		/// Use this method to get these simple types at runtime from their
		/// serialized form or from some external query.
		/// </para>
        /// </summary>
        /// <param name="sName"> - The name of the desired DataType, e.g. "int", "double", "string", etc.</param>
        /// <returns>An object of time ccl.sb.DataType for the name.
        /// If the string is not a recognized member of our unmodifiable registry
        /// for ccl.sb data types, returns null.</returns>
        public static DataType ForName(string sName)
        {
            // A null or unknown name returns null rather than throwing; the lookup exception is
            // swallowed.
            if ( sName == null )
                return null;
            try
            {
                return _allTypes[sName];
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Returns all legal types.
        /// </summary>
        /// <returns>an unmodifiable list of all legal DataType values</returns>
        public static ReadOnlyCollection<DataType> AllTypes()
        {
            // Returns a fresh snapshot on each call, so callers cannot change the registry through
            // it. Dictionary order is not guaranteed.
            return new ReadOnlyCollection<DataType>(new List<DataType>(_allTypes.Values));
        }


        /// <summary>
        /// Return the sb data type for the given .NET object, for data we can use in this DLR.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DataType ForType(System.Object obj)
        {
            // Throws NullReferenceException on a null obj, because GetType is called on it.
            return ForType(obj.GetType());
        }


        /// <summary>
        /// Return the sb data type for the given .NET type, for data we can use in this DLR.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DataType ForType(System.Type type)
        {
            // The checks run in order and the first match wins; any exception in the reflection
            // lookups ends in a null result.
            try
            {
                if (   System.Type.GetType("System.Int32").IsAssignableFrom(type))
                    return INTTYPE;

                if (   System.Type.GetType("System.Int64").IsAssignableFrom(type))
                    return LONGTYPE;

                if (   System.Type.GetType("System.Double").IsAssignableFrom(type))
                    return DOUBLETYPE;

                if (   System.Type.GetType("System.Boolean").IsAssignableFrom(type))
                    return BOOLTYPE;

                if (   System.Type.GetType("System.String").IsAssignableFrom(type))
                    return STRINGTYPE;

                // Type.GetType with a bare name searches only the calling assembly and mscorlib;
                // if it returns null, the call throws and the method returns null.
                if (   System.Type.GetType("DraraNor.SB.Timestamp").IsAssignableFrom(type))
                    return TIMESTAMPTYPE;

                // Only byte[] maps to blob; other byte collections fall through to the IList check
                // and become list.
                if (   System.Type.GetType("System.Byte").MakeArrayType().IsAssignableFrom(type))
                    return BLOBTYPE;

                if (   System.Type.GetType("DraraNor.SB.Tuple").IsAssignableFrom(type))
                    return TUPLETYPE;

                if (   System.Type.GetType("DraraNor.SB.Function").IsAssignableFrom(type))
                    return FUNCTIONTYPE;

                // Search the interfaces of the incoming type to see if it implements the generic IList.  
                // If so, return a LIST type.
                foreach ( Type thisInterface in type.GetInterfaces() )
                {
                    // Any type that implements a generic IList<T>, such as List<int>, maps to
                    // LIST. byte[] is caught earlier as blob.
                    if (    thisInterface.IsGenericType 
                         && thisInterface.GetGenericTypeDefinition().IsAssignableFrom( IListType ) )
                    {
                        return LISTTYPE;
                    }
                }

                // Unsupported types, such as float or DateTime, give null rather than throwing.
                return null;
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        private string _sName;

        private readonly int _nTypeSize;
        
        private readonly string _sSqlName;

        // The EnumValue property is publically readable, but only internally settable.
        public EnumVal EnumValue { get; }

        private DataType(string name, int size, EnumVal type, string sqlname)
        {
            this._sName = name;
            _nTypeSize = size;
            _sSqlName = sqlname;
            this.EnumValue = type;
        }


        private DataType(string name, int size, EnumVal type)
        {
            this._sName = name;
            _nTypeSize = size;
            _sSqlName = name;
            this.EnumValue = type;
        }


        private DataType()
        {
        }


        public static DataType BOOL
        {
            get { return BOOLTYPE; }
        }

        public static DataType INT
        {
            get { return INTTYPE; }
        }

        public static DataType LONG
        {
            get { return LONGTYPE; }
        }

        public static DataType DOUBLE
        {
            get { return DOUBLETYPE; }
        }

        public static DataType STRING
        {
            get { return STRINGTYPE; }
        }

        public static DataType TIMESTAMP
        {
            get { return TIMESTAMPTYPE; }
        }

        public static DataType BLOB
        {
            get { return BLOBTYPE; }
        }


        public static DataType TUPLE
        {
            get { return TUPLETYPE; }
        }


        public static DataType LIST
        {
            get { return LISTTYPE; }
        }


        public static DataType CAPTURE
        {
            get { return CAPTURETYPE; }
        }


        public static DataType FUNCTION
        {
            get { return FUNCTIONTYPE; }
        }


        public bool IsVariableSize()
        {
            // VARIABLE_SIZE is -1, so any negative size counts as variable.
            return _nTypeSize < 0;
        }

        public int GetSize()
        {
            return _nTypeSize;
        }

        public string GetName()
        {
            return _sName;
        }

        /** Same as getName(), to make code easier to port to/from Java */
        public string Name { get { return GetName(); } }

        public override sealed bool Equals(Object obj)
        {
            // Compares only EnumVal, so two instances with the same kind are equal even if their
            // names differ.
            return obj != null && obj.GetType() == GetType() && this.EnumValue == ((DataType)obj).EnumValue;
        }

        public override sealed int GetHashCode()
        {
            return (int)EnumValue;
        }

        public override sealed string ToString()
        {
            return _sName;
        }


        public string GetSQLName()
        {
            return _sSqlName;
        }


        /// <summary>
        /// Null gives false. An EnumVal outside the known cases, such as UNDEFINED, throws instead
        /// of returning false.
        /// </summary>
        public static bool IsSimpleType(DataType t)
        {
            if ( t == null )
                return false;
                
            switch ( t.EnumValue )
            {
                case EnumVal.INT:
                case EnumVal.DOUBLE:
                case EnumVal.STRING:
                case EnumVal.TIMESTAMP:
                case EnumVal.BOOL:
                case EnumVal.LONG:
                case EnumVal.BLOB:
                    return true;
                    
                case EnumVal.TUPLE:
                case EnumVal.LIST:
                case EnumVal.CAPTURE:
                case EnumVal.FUNCTION:
                    return false;
                    
                default:
                    throw new DraraNorException("Unknown DataType: " + t);
            }
        }


        /// <summary>
        /// Excludes timestamp and blob, unlike IsSimpleType; null gives false and unknown kinds
        /// throw.
        /// </summary>
        public static bool IsValueType(DataType t)
        {
            if ( t == null )
                return false;
                
            switch ( t.EnumValue )
            {
                case EnumVal.INT:
                case EnumVal.DOUBLE:
                case EnumVal.STRING:
                case EnumVal.BOOL:
                case EnumVal.LONG:
                    return true;
                    
                case EnumVal.BLOB:
                case EnumVal.TIMESTAMP:
                case EnumVal.TUPLE:
                case EnumVal.LIST:
                case EnumVal.CAPTURE:
                case EnumVal.FUNCTION:
                    return false;
                    
                default:
                    throw new DraraNorException("Unknown DataType: " + t);
            }
        }
    }
}
