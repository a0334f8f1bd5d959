using System;
using System.Text;
using System.Reflection;

namespace DraraNor.SB
{

    /// <summary>
    /// Objects of this type describe the fully-specified data type of certain
    /// objects.
    /// <para>
    /// This class is abstract and associated with a static factory method for
    /// each of the types extending this class.
    /// </para><para>
    /// Sub-classets contain an enumeration value indicating what kind of type is
    /// represented.  Based on that value, the other attributes may or may not
    /// have significance and may or may not contain real values.
    /// </para><para>
    /// Also based on that value, different static factory methods have different
    /// signatures.
    /// </para><para>
    /// To be a "fully specified" type, an object of this class primarily
    /// contains this information:
    /// <table style="border-width:1px; text-align:left; border-spacing:0px; border-style:solid;">
    /// <tr style="border-width:1px; font-size: bigger; border-style:solid; padding:3px;">
    /// <th style="border-width:1px; border-style:solid; padding:3px;">Value Type</th>
    /// <th style="border-width:1px; border-style:solid; padding:3px;">Typing Information</th>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> INT </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "int" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> LONG </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "long" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> DOUBLE </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "double" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> BOOL </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "bool" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> STRING </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "string" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> TIMESTAMP </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "timestamp" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> BLOB </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> Name is "blob" </td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> TUPLE </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> name is "tuple" and contains a valid nested schema</td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> LIST </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> name is "list" and contains a valid nested list element type name; that name is of a valid DataType.EnumVal</td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> CAPTURE </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> name is "capture" and contains a valid nested captured name that has not yet been resolved</td>
    /// </tr><tr>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> FUNCTION </td>
    /// <td style="border-width:1px; border-style:solid; padding:3px;"> name is "function" and created with valid arguments and a return type</td>
    /// </tr>
    /// </table>
    /// </para>
    /// </summary>
    public abstract class CompleteDataType : System.ICloneable, System.IDisposable
    {
        /// <summary>
        /// Simple types are shared singletons, so ForInt() and the like hand back the same instance
        /// on every call; callers must not mutate them.
        /// </summary>
        protected static CompleteDataType BOOL = new SimpleType(DataType.BOOL);
        protected static CompleteDataType BLOB = new SimpleType(DataType.BLOB);
        protected static CompleteDataType DOUBLE = new SimpleType(DataType.DOUBLE);
        protected static CompleteDataType INT = new SimpleType(DataType.INT);
        protected static CompleteDataType LONG = new SimpleType(DataType.LONG);
        protected static CompleteDataType STRING = new SimpleType(DataType.STRING);
        protected static CompleteDataType TIMESTAMP = new SimpleType(DataType.TIMESTAMP);


        /** Used by sub-classes as to what is returned by GetSize().  Indicates the type is not a fixed size type.  */
        public const int VARIABLE_SIZE = -1;


        /// <summary>
        /// Only the fields that match the kind in type are set; the rest stay null, so accessors
        /// for other kinds return null.
        /// </summary>
        protected DataType type = null;
        protected Schema schema = null;
        protected CompleteDataType cdt = null;
        protected string captureName = null;
        protected Schema argumentSchema = null;
        protected CompleteDataType returnType = null;

    
        public DataType DataType { get { return type; } }

        /// <summary>
        /// Throws if type is null, which only the bare base state would allow; every shown subclass
        /// sets type in its constructor.
        /// </summary>
        public string Name { get { return type.GetName(); } }


        public Schema Schema { get { return schema; } }


        public CompleteDataType ElementType { get { return cdt; } }


        public string CaptureName { get { return captureName; } }


        public Schema ArgumentSchema { get { return argumentSchema; } }


        public CompleteDataType ReturnType { get { return returnType; } }


        /// <summary>
        /// Maps a simple DataType to its shared singleton; TUPLE, LIST, CAPTURE and FUNCTION fall
        /// to the default and throw IllegalArgumentException.
        /// </summary>
        public static CompleteDataType ForSimpleType(DataType dt)
        {
            switch ( dt.EnumValue )
            {
                case DataType.EnumVal.INT:     return INT;

                case DataType.EnumVal.DOUBLE:  return DOUBLE;

                case DataType.EnumVal.STRING:  return STRING;

                case DataType.EnumVal.TIMESTAMP: return TIMESTAMP;

                case DataType.EnumVal.BOOL:    return BOOL;

                case DataType.EnumVal.LONG:    return LONG;

                case DataType.EnumVal.BLOB:    return BLOB;
    
                // Reached for any non-simple kind, since those need nested information that a bare
                // DataType cannot supply.
                default:          throw new IllegalArgumentException("DataType " + dt.ToString() + " is not a simple type");
            }
        }


        public static CompleteDataType ForBlob()
        {
            return BLOB;
        }


        public static CompleteDataType ForBool()
        {
            return BOOL;
        }


        /// <summary>
        /// Creates a CompleteDataType for a capture type.
        /// </summary>
        /// <param name="captureName">the name of the capture</param>
        /// <returns>a CompleteDataType for the given capture type</returns>
        public static CompleteDataType ForCapture(String captureName)
        {
            // Each call builds a new object, unlike the simple-type factories; equality is by
            // capture name, not identity.
            return new CaptureType(captureName);
        }


        public static CompleteDataType ForDouble()
        {
            return DOUBLE;
        }


        /// <summary>
        /// Creates a CompleteDataType for a function type.
        /// </summary>
        /// <param name="argumentList">Names/types of formal arguments.  May be null.</param>
        /// <param name="returnType">The function's return type.</param>
        /// <returns>a CompleteDataType for the given function type</returns>
        public static CompleteDataType ForFunction(Schema argumentList, CompleteDataType returnType)
        {
            // A null argumentList is replaced by an empty Schema in the FunctionType constructor,
            // so ArgumentSchema is never null afterwards.
            return new FunctionType(argumentList, returnType);
        }


        public static CompleteDataType ForInt()
        {
            return INT;
        }


        public static CompleteDataType ForList(CompleteDataType elementType)
        {
            // The element type is stored as given and not copied; a null element type makes
            // Equals, hashing and ToHumanString throw later.
            return new ListType(elementType);
        }


        public static CompleteDataType ForLong()
        {
            return LONG;
        }


        public static CompleteDataType ForString()
        {
            return STRING;
        }


        public static CompleteDataType ForTimestamp()
        {
            return TIMESTAMP;
        }


        /// <summary>
        /// Creates a CompleteDataType for a tuple type with given schema.
        /// </summary>
        /// <param name="schema">the schema of the tuple</param>
        /// <returns>a CompleteDataType for the given tuple type</returns>
        public static CompleteDataType ForTuple(Schema schema)
        {
            // The schema is held by reference, so later changes to it show through this type's
            // equality and hash.
            return new TupleType(schema);
        }


        /// <summary>
        /// Report whether this complete data type is equal to another, including names of tuples and captures.
        /// </summary>
        /// <param name="obj">the object to compare to</param>
        /// <returns>Returns whether the two are equal, including names of tuples and captures.</returns>
        public abstract override bool Equals(Object obj);
        
        
        /// <summary>
        /// Return true if two types are "equal", excluding names of tuples and captures.
        /// </summary>
        /// <param name="cdt">the type to compare to</param>
        /// <returns>true if this type is "equal" to the parameter
        /// cdt, ignoring tuple and capture names.</returns>
        public abstract bool EqualTypes(CompleteDataType cdt);


        internal abstract string ToHumanString();


        /// <summary>
        /// Hash mixes the DataType hash, which is its EnumVal number, with the nested parts, so it
        /// stays consistent with the subclasses' Equals. For a capture named "x", the result is the
        /// capture name hash plus 7 * 17.
        /// </summary>
        public override int GetHashCode()
        {
            int myHash = this.DataType.GetHashCode();
            switch (this.DataType.EnumValue)
            {
                case DataType.EnumVal.TUPLE:
                    return 31 * myHash + this.Schema.GetHashCode();

                case DataType.EnumVal.LIST:
                    return 31 * myHash + this.ElementType.GetHashCode();

                case DataType.EnumVal.CAPTURE:
                    // Uses a helper rather than string.GetHashCode so the value is stable across
                    // runs and processes.
                    return SBUtil.GetJavaHashCode(captureName) + 7 * myHash;

                case DataType.EnumVal.FUNCTION:
                    // ArgumentSchema is never null after the FunctionType constructor, but a null
                    // ReturnType throws here.
                    return myHash + 7 * this.ArgumentSchema.GetHashCode() + 17 * this.ReturnType.GetHashCode();
            }
            return myHash;
        }


        public override String ToString()
        {
            return ToHumanString();
        }


        /// <summary>
        /// Builds a new wrapper over the same nested schema, element type or return type; nested
        /// parts are shared, not deep-copied.
        /// </summary>
        public virtual object Clone()
        {
            if ( this != null )
            {
                // A simple type is cloned to a new SimpleType, so the clone equals the singleton
                // but is not the same instance.
                if ( DataType.IsSimpleType(type) )
                    return new SimpleType(type);
                else if ( type == DataType.TUPLE )
                    return new TupleType(schema);
                else if ( type == DataType.LIST )
                    return new ListType(cdt);
                else if ( type == DataType.CAPTURE )
                    return new CaptureType(captureName);
                else if ( type == DataType.FUNCTION )
                    return new FunctionType(argumentSchema, returnType);
            }
            // Only reached when type matches none of the known kinds.
            throw new DraraNorException("Cannot clone CompleteDataType of unknown type " + type.ToString());
        }


        /// <summary>
        /// These Is*Type helpers accept null and return false for it instead of throwing.
        /// </summary>
        public static bool IsSimpleType(CompleteDataType type)
        {
            return type != null && DataType.IsSimpleType(type.type);
        }


        public static bool IsTupleType(CompleteDataType type)
        {
            return type != null && type.type == DataType.TUPLE;
        }


        public static bool IsListType(CompleteDataType type)
        {
            return type != null && type.type == DataType.LIST;
        }


        public static bool IsCaptureType(CompleteDataType type)
        {
            return type != null && type.type == DataType.CAPTURE;
        }


        public static bool IsFunctionType(CompleteDataType type)
        {
            return type != null && type.type == DataType.FUNCTION;
        }


        /// <summary>
        /// Returns the number of bytes this data type requires when placed in a tuple
        /// buffer.
        /// Return ({@link #VARIABLE_SIZE}) for variable size types (like STRING and
        /// BLOB).
        /// </summary>
        /// <returns>the number of bytes this data type requires when placed in a tuple 
        /// buffer.</returns>
        public virtual int GetSize()
        {
            // Only SimpleType overrides this; tuples, lists, captures and functions always report
            // VARIABLE_SIZE.
            return VARIABLE_SIZE;
        }
        

        /// <summary>
        /// Requires the same runtime subclass as well as the same DataType, so a cloned SimpleType
        /// still matches the singleton.
        /// </summary>
        protected bool EqualsBaseTypes(CompleteDataType cdt)
        {
            return cdt != null && cdt.GetType() == GetType() && this.type.Equals(cdt.type);
        }

        public virtual void Dispose()
        {
        }
    }


    /// <summary>
    /// Types a capture by its name alone; the name stands for a type that has not yet been
    /// resolved.
    /// </summary>
    internal class CaptureType : CompleteDataType
    {
        public CaptureType(string capName)
        {
            this.type = DataType.CAPTURE;
            this.captureName = capName;
        }
        

        public override bool Equals(Object obj)
        {
            // Equality and EqualTypes both compare the capture name, so for captures the name is
            // never ignored. A null captureName throws here.
            return obj != null && obj.GetType() == GetType() && this.captureName.Equals(((CompleteDataType)obj).CaptureName);
        }


        public override bool EqualTypes(CompleteDataType cdt)
        {
            return this.Equals(cdt);
        }


        internal override string ToHumanString()
        {
            // Shown with a leading '@', so capture "x" prints as "@x".
            return '@' + captureName;
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
    }


    internal class FunctionType : CompleteDataType
    {
        /// <summary>
        /// Replacing a null argument list with an empty Schema keeps Equals, hashing and
        /// ToHumanString free of null checks on arguments.
        /// </summary>
        public FunctionType(Schema arguments, CompleteDataType returnType)
        {
            this.type = DataType.FUNCTION;
            if (arguments != null)
                this.argumentSchema = arguments;
            else
                this.argumentSchema = new Schema();
            this.returnType = returnType;
        }


        public override bool Equals(Object obj)
        {
            if (obj == null || obj.GetType() != GetType())
                return false;
            FunctionType rhs = (FunctionType)obj;
            // Argument schemas are compared with full Equals even in the name-blind EqualTypes
            // below, so argument names always count.
            return this.ReturnType.Equals(rhs.ReturnType) && this.ArgumentSchema.Equals(rhs.ArgumentSchema);
        }


        public override bool EqualTypes(CompleteDataType cdt)
        {
            FunctionType that = cdt as FunctionType;
            return that != null && this.ReturnType.EqualTypes(that.ReturnType) && this.ArgumentSchema.Equals(that.ArgumentSchema);
        }


        internal override string ToHumanString()
        {
            // For example, an empty argument schema returning int prints as the schema's own text
            // followed by " -> int".
            return ArgumentSchema.ToHumanString() + " -> " + ReturnType.ToHumanString();
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

    }


    internal class ListType : CompleteDataType
    {
        public ListType(CompleteDataType dt)
        {
            this.type = DataType.LIST;
            this.cdt = dt;
        }


        public override bool Equals(Object obj)
        {
            // Element types are compared recursively, so list(list(int)) equals only another
            // list(list(int)).
            return obj != null && obj.GetType() == GetType() && this.ElementType.Equals(((CompleteDataType)obj).ElementType);
        }


        public override bool EqualTypes(CompleteDataType cdt)
        {
            // `cdt is ListType` is false for null, so a null argument returns false without
            // reaching ElementType.
            return cdt is ListType && this.ElementType.EqualTypes(cdt.ElementType);
        }


        internal override string ToHumanString()
        {
            // Nested lists print recursively, such as "list(list(int))".
            return "list(" + cdt.ToHumanString() + ")";
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    internal class TupleType : CompleteDataType
    {
        public TupleType(Schema s)
        {
            this.type = DataType.TUPLE;
            this.schema = s;
        }


        public override bool Equals(Object obj)
        {
            // Schema.Equals decides equality, including field names; EqualTypes below uses
            // SameFieldTypes to ignore names.
            return obj != null && obj.GetType() == GetType() && this.Schema.Equals(((CompleteDataType)obj).Schema);
        }


        public override bool EqualTypes(CompleteDataType cdt)
        {
            TupleType that = cdt as TupleType;
            return that != null && this.Schema.SameFieldTypes(that.Schema);
        }


        internal override string ToHumanString()
        {
            // Prints fields in schema order as "name type" separated by commas, for example "(a
            // int, b list(string))".
            StringBuilder buf = new StringBuilder();
            buf.Append("(");
            bool first = true;
            foreach (Schema.Field f in schema.GetFields())
            {
                if ( ! first)
                    buf.Append(", ");
                first = false;
                buf.Append(f.Name);
                buf.Append(" ");
                buf.Append(f.CompleteDataType.ToHumanString());
            }
            buf.Append(")");
            return buf.ToString();
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }


    internal class SimpleType : CompleteDataType
    {
        public SimpleType(DataType t)
        {
            this.type = t;
        }
        

        public override bool Equals(Object obj)
        {
            // Compares by EnumVal, so a clone and the shared singleton compare equal.
            return obj != null && obj.GetType() == GetType() && ((SimpleType)obj).type.EnumValue == type.EnumValue;
        }


        public override bool EqualTypes(CompleteDataType cdt)
        {
            return this.EqualsBaseTypes(cdt);
        }


        internal override string ToHumanString()
        {
            return type.ToString();
        }


        public override int GetSize()
        {
            // Fixed sizes come from DataType: int and bool give 4; long, double and timestamp give
            // 8; string and blob give -1.
            return type.GetSize();
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
