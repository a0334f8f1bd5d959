using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using DraraNor.SB.Lite;

namespace DraraNor.SB {
    /// <summary>
    /// The metadata for DraraNor tuples that defines the field names, types, ordering, and
    /// default values.
    /// <para>
    /// Each Schema object has various subtypes of <see cref="Field"/> stored sequentially within
    /// it. Each subtype represents a different {@link DataType}. Fields can be retrieved by
    /// index or by name.
    /// </para>
    /// </summary>
    public class Schema {

        #region Static Types

        /// <summary>
        /// Represents one field in a Schema.
        /// </summary>
        public class Field : System.ICloneable, IDisposable {

            /// <summary>
            /// Caches GetHashCode. A value of 0 means "not computed", so a real hash of 0 is
            /// recomputed on each call.
            /// </summary>
            private int intHash = 0;
            /// <summary>
            /// Lazily built by ToPathlessField, then reused on each later call.
            /// </summary>
            private Field pathlessField = null;

            private readonly CompleteDataType completeType;

            /// <summary>
            /// This is set by SetContainingSchema when a Schema adopts the field, and copied from
            /// the source field by the copy constructors.
            /// </summary>
            private Schema containingSchema = null;
            /// <summary>
            /// This is null for a top-level field. For a nested field it holds the pathless
            /// ancestors, with the outermost first and the leaf excluded.
            /// </summary>
            private List<Field> fieldPath = null;

            /// <summary>
            /// Create a Field given a Field and a list of names of Fields,
            /// Field path.
            /// </summary>
            /// <param name="sName">name of the Field</param>
            /// <param name="field">Field</param>
            /// <param name="fieldPathList">list of names of nested Fields</param>
            private Field(string sName, Field field, List<Field> fieldPathList) {
                // Only Name and fieldPath differ from the source field. The type, owner, index and
                // description are taken over unchanged.
                Name = sName;
                completeType = field.completeType;
                containingSchema = field.containingSchema;
                Index = field.Index;
                Description = field.Description;
                fieldPath = fieldPathList;
            }

            /// <summary>
            /// Create a nested Field
            /// </summary>
            /// <param name="fieldPathList"> the list of names to reach a nested field</param>
            /// <exception cref="IllegalArgumentException">if a Field cannot be created</exception>
            public Field(List<Field> fieldPathList) {
                // A null list throws NullReferenceException here, before the empty-list check.
                int listSize = fieldPathList.Count;
                if (listSize == 0) {
                    throw new IllegalArgumentException("Cannot construct a Field with an empty list of Fields");
                }

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < fieldPathList.Count; i++) {
                    if (i > 0) {
                        sb.Append(".");
                    }
                    // Short names are joined, so the pathless elements used in GetFieldHelper
                    // produce "a.b.c" and not repeated prefixes.
                    sb.Append(fieldPathList[i].GetShortName());
                }
                this.Name = sb.ToString();
                // Every element but the last becomes the path. The last element supplies the
                // identity and type.
                this.fieldPath = new List<Field>(fieldPathList.GetRange(0, listSize - 1));
                Field topField = fieldPathList[listSize-1];
                this.containingSchema = topField.containingSchema;
                this.Index = topField.Index;
                this.Description = topField.Description;
                this.completeType = topField.completeType;
            }

            /// <summary>
            /// Create a Field.
            /// </summary>
            /// <param name="name">name of the field</param>
            /// <param name="type">type of the field</param>
            /// <exception cref="IllegalArgumentException">if a Field cannot be created</exception>
            public Field(string name, CompleteDataType type) {
                this.Name = name;
                this.completeType = type;
            }

            /// <summary>
            /// Copy constructor used by <see cref="Clone"/>.
            /// </summary>
            /// <param name="field">field to clone.</param>
            public Field(Field field) {
                Name = field.Name;
                completeType = field.completeType;
                
                containingSchema = field.containingSchema;

                // Copy instance fields
                Description = field.Description;
                Index = field.Index;
                // The path list is shared with the source, not copied.
                fieldPath = field.fieldPath;
            }


            /// <summary>
            /// Basic representation of Field information.
            /// </summary>
            /// <returns>A String with basic information about the Field.</returns>
            public override string ToString() {
                // The null-conditional keeps ToString usable when the type is null.
                // ToStringWithFields has no such guard.
                return Name + " " + completeType?.ToString();
            }

            /// <summary>
            /// Create a string representation with the type information and nested fields represented.
            /// </summary>
            /// <returns>A string with the Field name, type, and nested fields.</returns>
            public string ToStringWithFields() {
                return Name + " " + completeType.ToHumanString();
            }

            /// <summary>
            /// Get the name of the field.
            /// </summary>
            /// <returns>A String with the Field name.</returns>
            public string Name { get; }

            /// <summary>
            /// Get the name of the field.
            /// </summary>
            /// <returns>A String with the Field name.</returns>
            public string GetName() {
                return Name;
            }

            /// <summary>
            /// Gets the "short name" for this field: the field name
            /// minus everything through its last dot (.) character.
            /// For example, for a field called "field.path.fieldName",
            /// the short name is "fieldName".
            /// </summary>
            /// <returns>The name of the field after the last dot.</returns>
            public string GetShortName() {
                int dotIndex = Name.LastIndexOf('.');
                if (dotIndex >= 0) {
                    return Name.Substring(dotIndex + 1);
                }
                return Name;
            }

            /// <summary>
            /// Provides the Schema for this Field.
            /// </summary>
            public Schema Schema {
                get {
                    // This returns the schema of the nested tuple type, not the schema that
                    // contains this field. GetContainingSchema gives the containing one.
                    return completeType.Schema;
                }
            }

            /// <summary>
            /// Provides the Schema for this Field.
            /// </summary>
            /// <returns>The schema of null if type isn't tuple.</returns>
            public Schema GetSchema() {
                return completeType.Schema;
            }

            /// <summary>
            /// Provides the Element Type for this Field.
            /// </summary>
            public CompleteDataType ElementType {
                get {
                    return GetElementType();
                }
            }
            
            /// <summary>
            /// Provides the Element Type for this Field.
            /// </summary>
            /// <returns>The element type or null if type isn't list</returns>
            public CompleteDataType GetElementType() {
                return completeType.ElementType;
            }
            
            /// <summary>
            /// Provides the Return Type for this Field.
            /// </summary>
            public CompleteDataType ReturnType {
                get {
                    return GetReturnType();
                }
            }

            /// <summary>
            /// Provides the Return Type for this Field.
            /// </summary>
            /// <returns>The return type or null if type isn't function</returns>
            public CompleteDataType GetReturnType() {
                return completeType.ReturnType;
            }

            /// <summary>
            /// Provides the Argument Schema for this Field.
            /// </summary>
            public Schema ArgumentSchema { 
                get {
                    return GetArgumentSchema();
                }
            }

            /// <summary>
            /// Provides the Argument Schema for this Field.
            /// </summary>
            /// <returns>The argument schema or null if type isn't function</returns>
            public Schema GetArgumentSchema() {
                return completeType.ArgumentSchema;
            }
                
            /// <summary>
            /// Provides the DataType for this Field.
            /// </summary>
            public DataType DataType { 
                get {
                    return GetDataType();
                }
            }

            /// <summary>
            /// Provides the DataType for this Field.
            /// </summary>
            /// <returns>The data type of this field.</returns>
            public DataType GetDataType() {
                return completeType.DataType;
            }

            /// <summary>
            /// Provides the Complete Type for this Field.
            /// </summary>
            public CompleteDataType CompleteDataType { 
                get {
                    return GetCompleteDataType();
                }
            }

            /// <summary>
            /// Provides the Complete Type for this Field.
            /// </summary>
            /// <returns>A CompleteDataType representing the Field.</returns>
            public CompleteDataType GetCompleteDataType() {
                return completeType;
            }


            /// <summary>
            /// Get the index of the field in the schema where this field appears.
            /// </summary>
            public int Index { get; private set; }

            /// <summary>
            /// Get the fieldIndex.
            /// </summary>
            /// <returns>int value of Field index</returns>
            public int GetIndex() {
                return Index;
            }

            /// <summary>
            /// Gets the description of the field.
            /// </summary>
            public string Description { get; set; }


            /// <summary>
            /// Get the description of the Field.
            /// </summary>
            /// <returns>A string that describes the Field.</returns>
            public string GetDescription() {
                return Description;
            }


            /// <summary>
            /// Gets a given field's schema if it is a nested tuple in the schema.
            /// Works recursively down into the nested schemas with the . syntax.
            /// </summary>
            /// <param name="fieldPathName">path to field within nested schemas</param>
            /// <returns>A Field that represents the nested Field.</returns>
            public Field GetNestedField(string fieldPathName) {
                if (DataType.TUPLE != completeType.DataType) {
                    throw new TupleException(string.Format("{0}: Tried to get a nested field for a non-Tuple field: {1}", Name, fieldPathName));
                }
                // For a top-level field, the containing schema resolves "name.sub" and caches the
                // result.
                if (fieldPath == null || fieldPath.Count == 0) {
                    return GetContainingSchema()[Name + "." + fieldPathName];
                }
                // For a nested field, the lookup starts at the outermost schema in the path. Name
                // is already the full dotted path, so the composed string is a valid path from
                // there.
                return fieldPath[0].containingSchema[Name + "." + fieldPathName];
            }
            
            /// <summary>
            /// Gets the fields for this field if the data type is tuple.
            /// </summary>
            /// <returns>List of fields</returns>
            public Field[] GetNestedFields() {
                if (DataType.TUPLE != completeType.DataType) {
                    throw new TupleException("Tried to get nested fields for a non-Tuple field: " + Name);
                }
                Field[] fields = new Field[this.Schema.Fields.Length];
                int i = 0;
                foreach (Field f in this.Schema.Fields) {
                   // Each nested field is resolved by path, so the result carries full dotted
                   // names and paths, not the bare fields of the nested schema.
                   fields[i++] = GetNestedField(f.Name);
                }
                return fields;
            }

            /// <summary>
            /// Check if one field is of the same data type as another.
            /// </summary>
            /// <param name="other">Other field.</param>
            /// <returns>Boolean value indicating if the passed in field is of the same type as this field.</returns>
            public bool SameType(Field other) {
                return this.completeType.Equals(other.completeType);
            }
            
            /// <summary>
            /// Check if one type is the same as the field type for this field.
            /// </summary>
            /// <param name="type">other type to check.</param>
            /// <exception cref="TupleException">if the type is not the same as this fields type.</exception>
            public void CheckType(CompleteDataType type) {
                if (!completeType.Equals(type)) {
                    // A null type throws NullReferenceException when building the message, not
                    // TupleException.
                    throw new TupleException(string.Format("Schema.Field.CheckType: Expected {0}, got {1}", completeType.Name, type.Name));
                }
            }

            /// <summary>
            /// Get the size for the field in number of bytes.
            /// </summary>
            public int Size {
                get {
                    return completeType.GetSize();
                }
            }

            /// <summary>
            /// Get the size for the field in number of bytes.
            /// </summary>
            /// <returns>Int value of the size of this field in number of bytes.</returns>
            public int GetSize() {
                return completeType.GetSize();
            }


            /// <summary>
            /// Clone the field.
            /// </summary>
            /// <returns>A field of the same type to this field.</returns>
            public virtual object Clone() {
                return new Field(this);
            }


            /// <summary>
            /// Compares two Fields for equality.  Fields are equal if all of the following hold:
            /// <list type="bullet">
            /// <item><description> Their CompleteDataTypes are equal; </description></item>
            /// <item><description> Their names are the same; </description></item>
            /// <item><description> The "short" names of their field paths are the same.</description></item>
            /// </list>
            /// The Fields cannot be a scalar and a tuple or list, or a tuple and a list.
            /// </summary>
            /// <param name="obj">Object To Compare</param>
            /// <returns>True if all of the conditions are met.</returns>
            public override bool Equals(object obj) {
                if (obj == this) {
                    return true;
                }
                if (obj == null || obj.GetType() != GetType()) {
                    return false;
                }

                Field other = (Field)obj;
                if (!completeType.Equals(other.completeType)) {
                    return false;
                }
                if (!Name.Equals(other.Name)) {
                    return false;
                }
                // A top-level field never equals a nested field with the same name and type.
                if ((fieldPath == null && other.fieldPath != null) || (fieldPath != null && other.fieldPath == null)) {
                    return false;
                }
                if (fieldPath != null) {
                    // Compare the fieldPaths by name.  We maintain instance
                    // fields, containing schema and index for each nested field path
                    // element.  But we don't care about the schema containing those
                    // fields, just that the two Fields are considered to have the same
                    // path, i.e., that each path element has the same name.  Intermediate
                    // nested Schemas can even have the same name, too.

                    if (fieldPath.Count != other.fieldPath.Count) {
                        return false;
                    }
                    for (int i = 0; i < fieldPath.Count; i++) {
                        // Path elements are compared only by name, so their types and owners are
                        // not checked.
                        if (!fieldPath[i].Name.Equals(other.fieldPath[i].Name)) {
                            return false;
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Get HashCode.
            /// </summary>
            /// <returns>Hash code.</returns>
            public override int GetHashCode() {
                // The hash uses Name and type but not fieldPath. That is consistent with Equals,
                // which requires an equal Name.
                if (intHash != 0) {
                    return intHash;
                }

                int hash = 17;
                // A Java-style string hash is used, so the value is the same on every run, unlike
                // string.GetHashCode on .NET Core.
                hash = 29 * hash + SBUtil.GetJavaHashCode(Name);
                hash = 31 * hash + (int) (completeType.GetHashCode());

                this.intHash = hash;
                return hash;
            }

            /// <summary>
            /// Get the Schema that the field is contained in.
            /// </summary>
            /// <returns>A Schema that the field is in.</returns>
            internal Schema GetContainingSchema() {
                return containingSchema;
            }

            /// <summary>
            /// Set the containing schema.
            /// </summary>
            /// <param name="schema">The schema the field is in.</param>
            internal void SetContainingSchema(Schema schema) {
                this.containingSchema = schema;
            }

            /// <summary>
            /// Set index.
            /// </summary>
            /// <param name="idx">Field index to set.</param>
            internal void SetIndex(int idx) {
                this.Index = idx;
            }

            /// <summary>
            /// Converts a field to be pathless.
            /// </summary>
            /// <returns>Field with no field path. Preserves the field name and index.</returns>
            internal Field ToPathlessField() {
                Field myField = this;
                // A top-level field is already pathless and is returned as it is.
                if (fieldPath == null) {
                    return this;
                }
                if (pathlessField == null) {
                    // This keeps the short name, for example "c" from "a.b.c", together with the
                    // same index and type.
                    pathlessField = new Field(myField.GetShortName(), this, null);
                }
                return pathlessField;
            }

            /// <summary>
            /// Get the hash of the bytes.
            /// </summary>
            /// <param name="stream">Stream to write to for hash generation.</param>
            internal void GetHashBytes(MemoryStream stream) {
                // Encoding.Default depends on the platform, so non-ASCII names may hash
                // differently across runtimes.
                byte[] curBytes = System.Text.Encoding.Default.GetBytes(Name);
                stream.Write(curBytes, 0, curBytes.Length);
                curBytes = System.Text.Encoding.Default.GetBytes(DataType.ToString());
                stream.Write(curBytes, 0, curBytes.Length);
                if (DataType.IsSimpleType(DataType)) {
                    // For simple types the byte size is part of the hash, so types of different
                    // widths give different hashes.
                    curBytes = System.Text.Encoding.Default.GetBytes(Size.ToString());
                    stream.Write(curBytes, 0, curBytes.Length);
                }
                else if (DataType.TUPLE.Equals(DataType)) {
                    // A nested tuple contributes its own 16-byte digest instead of its fields, so
                    // the hash recurses through nested schemas.
                    stream.Write(Schema.GetHash(), 0, UUID_LENGTH);
                }
                else if (DataType.LIST.Equals(DataType)) {
                    // List element types are hashed as a field with the fixed name "list", so the
                    // element type nests recursively.
                    Field anon = new Field("list", ElementType);
                    anon.GetHashBytes(stream);
                }
                else if (DataType.FUNCTION.Equals(DataType)) {
                    // A function hashes its return type under the fixed name "return", followed by
                    // the argument schema digest.
                    Field anon = new Field("return", ReturnType);
                    anon.GetHashBytes(stream);
                    stream.Write(ArgumentSchema.GetHash(), 0, UUID_LENGTH);
                }
                else {
                    // This throws for any DataType that is not simple, tuple, list or function, so
                    // schemas holding such a type cannot be hashed or constructed.
                    throw new DraraNorException("Unknown type " + DataType + " for field " + Name);
                }
            }

            /// <summary>
            /// Get the field path.
            /// </summary>
            /// <returns>A list of names to reach a nested field.</returns>
            internal List<Field> GetFieldPath() {
                return fieldPath;
            }

            /// <summary>
            /// Get the Field with no field path.
            /// </summary>
            /// <returns>A field that has not field path.</returns>
            internal Field GetPathlessField() {
                return pathlessField;
            }


            public virtual void Dispose() {
            }
        }

        #endregion

        /// <summary>
        /// The byte order is fixed when the schema is created, from the running machine.
        /// </summary>
        private readonly ByteOrder byteOrder = ByteOrder.NativeOrder();


        /// <summary>
        /// Array of Fields associated with this Schema.
        /// </summary>
        public Field[] Fields { get; private set;}

        /// <summary>
        /// The name of this Schema.
        /// </summary>
        public string Name { get; private set; }

        internal const int UUID_LENGTH = 16;

        internal const string UNNAMED_SCHEMA_NAMESTRING = "";
        
        /// <summary>
        /// Number of bytes used at the beginning of a data structures (such as a Tuple) for a header.
        /// </summary>
        internal const int HEADER_SIZE = sizeof(int);

        /// <summary>
        /// Number of bytes used at the beginning of a string for a header.
        /// </summary>
        internal const int STRING_HEADER_SIZE = sizeof(int);

        /// <summary>
        /// Number of bytes used for tuple alignment.
        /// </summary>
        internal const int ALIGNMENT = sizeof(int);


        /// <summary>
        /// Creates a new unnamed schema without any fields.
        /// </summary>
        internal Schema() {
            // The empty-schema constructor leaves Name null, and ToString maps that to "".
            this.Fields = new Field[0];
            this.SetupFields();
            this.hash = this.GetHash();
        }

        /// <summary>
        /// Creates a named schema.
        /// </summary>
        /// <param name="sName">name of the schema</param>
        /// <param name="flds">list of field names</param>
        /// <exception cref="IllegalArgumentException">if any Field is unnamed</exception>
        /// <exception cref="SchemaException">if name or fields cause Schema object to be invalid</exception>
        public Schema(string sName, Field[] flds) {

            this.Name = sName;

            // If flds is null, Fields is never assigned, and SetupFields then throws on
            // Fields.Length.
            if (flds != null) {
                this.Fields = new Field[flds.Length];
                for (int i = 0; i < flds.Length; i++) {
                    // Each field is copied before SetupFields runs. SetIndex and
                    // SetContainingSchema then change only the copies, and the caller's Field
                    // objects keep the index and schema they had before.
                    this.Fields[i] = new Field(flds[i]);
                }
            }
            // SetupFields must run before GetHash because the index and containing schema are set
            // on the copies first. The hash reads only names, types and sizes, so it does not
            // depend on this order.
            SetupFields();
            // GetHash stores into the same hash field and returns it, so this assignment only
            // repeats that store. Both constructors compute the hash eagerly.
            this.hash = (this.GetHash());
        }


        /// <summary>
        /// Create a Schema from a schema string input.
        /// </summary>
        /// <param name="input">schema string</param>
        public Schema(string input)
            : this(SchemaUtil.FromXmlString(input)) {
        }


        /// <summary>
        /// Constructor used to copy a parsed schema.
        /// </summary>
        /// <param name="parsed">schema to copy.</param>
        private Schema(Schema parsed)
            : this(parsed.Name, parsed.Fields) {
        }

        /// <summary>
        /// Calculated as the size of the bit mask,
        /// a count of the bits required, 
        /// rounded to the word size.
        /// </summary>
        internal int GetNullMaskSize() {
            // This holds one null bit per field, rounded up to whole bytes and then to the word
            // size. For example, 10 fields need 2 bytes, which rounds to 4 when the word size is
            // 4.
            return BitOps.RoundToWord(BitOps.BytesRequiredForBits(Fields.Length));
        }

        

        /// <summary>
        /// Get a field from the Schema by name.
        /// </summary>
        /// <param name="sName">Field name to get.</param>
        /// <returns>A Field in the Schema.</returns>
        public Field this[string sName] {
            get {
                return GetFieldHelper(sName, true);
            }
        }

        /// <summary>
        /// Get Field in the Schema by index.
        /// </summary>
        /// <param name="index">Index for the Field.</param>
        /// <returns>A Field in the Schema at a given index.</returns>
        public Field this[int index] {
            get {
                return GetField(index);
            }
        }

        /// <summary>
        /// Gets a Field from the Schema by name.
        /// </summary>
        /// <param name="sName">Name of Field in Schema</param>
        /// <returns>A Field in the Schema</returns>
        public Field GetField(string sName) {
            return GetFieldHelper(sName, true);
        }

        /// <summary>
        /// Gets a Field from the Schema by index.
        /// </summary>
        /// <param name="nIndex">Index of Field to retrieve</param>
        /// <returns>A Field in the Schema</returns>
        /// <exception cref="NoSuchFieldException">if index is greater than the number of Fields in the Schema</exception>
        public Field GetField(int nIndex) {
            // Only the upper bound is checked here. A negative index reaches the array access and
            // throws IndexOutOfRangeException instead.
            if (nIndex >= Fields.Length) {
                throw new NoSuchFieldException("Index is greater than the number of fields in this schema ("
                                             + nIndex.ToString() + " > " + Fields.Length.ToString() + ")");
            }
            return Fields[nIndex];
        }

        /// <summary>
        /// Gets all Fields in the Schema.
        /// </summary>
        /// <returns>All the fields.</returns>
        public Field[] GetFields() {
            return Fields;
        }

        /// <summary>
        /// Gets the data types of the Fields in the Schema.
        /// </summary>
        /// <returns>An array of the data types of the Fields in the same order as the Fields in the Schema</returns>
        public DataType[] GetFieldTypes() {
            DataType[] fieldTypes = new DataType[Fields.Length];
            for (int i = 0; i < Fields.Length; i++) {
                fieldTypes[i] = Fields[i].DataType;
            }
            return fieldTypes;
        }


        /// <summary>
        /// Provides the index of the Field in the Schema with the given name.
        /// This method is basically the same as using Schema.getField() and then getting the Field's index,
        /// but this method will not throw a NoSuchFieldException when the Field is nested and hence inaccessible 
        /// by index. This method will return -1 for such nested Fields.
        /// To distinguish between Fields that do not exist in this Schema and Fields that are nested and hence
        /// have no index in this Schema, use the method Schema.hasField().
        /// </summary>
        /// <param name="name">The name of the Field</param>
        /// <returns>The index of the Field with the given name, or -1 if the name contains a '.' (dot) character,
        /// indicating that it is in a nested tuple and hence cannot be retrieved by position</returns>
        /// <exception cref="NoSuchFieldException">if the Field does not exist in the Schema</exception>
        public int GetFieldIndex(string name) {
            // A dotted name returns -1 without checking whether it exists. A top-level name that
            // does not exist throws TupleException from the lookup.
            if (name.IndexOf('.') == -1) {
                return GetField(name).GetIndex();
            }
            return -1;
        }

        /// <summary>
        /// Checks if a Field exists in this Schema.
        /// </summary>
        /// <param name="sFieldName">The name of the Field to check.</param>
        /// <returns>True if the field is in the Schema.</returns>
        public bool HasField(string sFieldName) {
            try {
                // GetFieldHelper is called with throwOnError set to false so that missing nested
                // paths return null. The catch covers the cases that throw anyway: an unknown
                // top-level name, or a path through a non-tuple field.
                return GetFieldHelper(sFieldName, false) != null;
            } catch (TupleException) {
                return false;
            }
        }


        /// <summary>
        /// Creates a simple Field with the given name and type.
        /// </summary>
        /// <param name="name">The name to give the Field</param>
        /// <param name="type">The DataType to give it</param>
        /// <returns>The newly created Field</returns>
        /// <exception cref="IllegalArgumentException">if name is null</exception>
        public static Field CreateField(string name, CompleteDataType type) {
            return new Field(name, type);
        }

        /// <summary>
        /// Creates a list Field with the given element type.
        /// </summary>
        /// <param name="name">The name to give the Field</param>
        /// <param name="elementType">The CompleteDataType of the progenitor type of the list</param>
        /// <returns>The newly created Field</returns>
        /// <exception cref="IllegalArgumentException">if name is null</exception>
        public static Field CreateListField(string name, CompleteDataType elementType) {
            return new Field(name, CompleteDataType.ForList(elementType));
        }

        /// <summary>
        /// Creates a tuple Field with the given Schema.
        /// </summary>
        /// <param name="name">The name to give the Field</param>
        /// <param name="schema">The Schema of the basis of the tuple</param>
        /// <returns>The newly created Field</returns>
        /// <exception cref="IllegalArgumentException">if name is null</exception>
        public static Field CreateTupleField(string name, Schema schema) {
            return new Field(name, CompleteDataType.ForTuple(schema));
        }

        /// <summary>
        /// Creates a function reference Field with the given name, argument schema and return type.
        /// </summary>
        /// <param name="name">The name to give the Field</param>
        /// <param name="arguments">The argument Schema for the function</param>
        /// <param name="returnType">The type returned by this function</param>
        /// <returns>The newly created Field</returns>
        /// <exception cref="IllegalArgumentException">if name is null</exception>
        public static Field CreateFunctionField(string name, Schema arguments, CompleteDataType returnType) {
            return new Field(name, CompleteDataType.ForFunction(arguments, returnType));
        }


        /// <summary>
        /// Returns a 16-byte unique deterministic identifier for this schema.  This is based on an MD5
        /// hash of the length, name, and type of each field in the schema.
        /// </summary>
        /// <returns>A 16-byte unique deterministic identifier for this schema</returns>
        public byte[] GetHash() {
            // The hash is computed once and cached. Fields has a private setter and is only
            // assigned in the constructors, so the cached value remains consistent with the
            // fields.
            if (hash == null) {
                MemoryStream stream = new MemoryStream();
                // The bytes are the concatenation of each field's name, type name and size or
                // nested hash, in field order. Reordering fields changes the hash. The schema Name
                // is not included, so two schemas with different names but identical fields hash
                // equal.
                foreach (Field field in Fields) {
                    field.GetHashBytes(stream);
                }
                byte[] bytes = new byte[stream.Length];
                stream.Position = 0;
                stream.Read(bytes, 0, (int)stream.Length);
                // An MD5 digest is always 16 bytes, which matches UUID_LENGTH as used by the
                // nested writes in Field.GetHashBytes.
                hash = MD5.Create().ComputeHash(bytes);
            }
            return hash;
        }

        /// <summary>
        /// Gets the name of the Schema.
        /// </summary>
        /// <returns>The name assigned to this Schema</returns>
        public string GetName() {
            return Name;
        }

        /// <summary>
        /// Provides the number of Fields in this Schema
        /// </summary>
        /// <returns>Number of fields</returns>
        public uint GetFieldCount() {
            return GetNumFields();
        }

        /// <summary>
        /// Provides the number of Fields in this Schema
        /// </summary>
        /// <returns>Number of fields</returns>
        public uint GetNumFields() {
            return (uint)Fields.Length;
        }

        /// <summary>
        /// Creates a read-write Tuple from a storage buffer.
        /// </summary>
        /// <param name="sourceBuffer">buffer storing the Tuple</param>
        /// <param name="offset">index of the start of the Tuple in the byte buffer</param>
        /// <param name="byteOrder">byte order of the Tuple's contents</param>
        /// <returns>A newly constructed Tuple backed by the buffer</returns>
        /// <exception ArgumentException="the buffer is null or does not contain a full Tuple at that offset">
        public Tuple CreateTuple(byte[] sourceBuffer, int offset, ByteOrder byteOrder) {
            // Only the start offset is validated. Whether the buffer holds a whole tuple from that
            // offset is left to TupleRep.
            if (sourceBuffer != null && offset >= 0 && offset < sourceBuffer.Length) {
                return new TupleRep(this, sourceBuffer, offset, byteOrder);
            } else {
                throw new ArgumentOutOfRangeException("Invalid byte range for read-write Tuple");
            }
        }

        /// <summary>
        /// Creates a read-write Tuple with this Schema.
        /// </summary>
        /// <returns>A newly created read-write Tuple</returns>
        public Tuple CreateTuple() {
            return new TupleRep(this);
        }


        /// <summary>
        /// Creates a read-only Tuple from a storage buffer.
        /// </summary>
        /// <param name="sourceBuffer">buffer storing the Tuple</param>
        /// <param name="offset">index of the start of the Tuple in the byte buffer</param>
        /// <param name="byteOrder">byte order of the Tuple's contents</param>
        /// <returns>A newly constructed read-only Tuple backed by the buffer</returns>
        /// <exception ArgumentException="the buffer is null or does not contain a full Tuple at that offset">
        public Tuple CreateReadOnlyTuple(byte[] sourceBuffer, int offset, ByteOrder byteOrder) {
            // The same start-only range check is used as in the read-write overload.
            if (sourceBuffer != null && offset >= 0 && offset < sourceBuffer.Length) {
                return new ReadOnlyTupleRep(this, sourceBuffer, offset, byteOrder);
            } else {
                throw new ArgumentOutOfRangeException("Invalid byte range for read-only Tuple");
            }
        }

        /// <summary>
        /// Creates a long string describing this schema and its fields.
        /// </summary>
        /// <returns>A schema representative string</returns>
        public string ToStringWithFields() {
            StringBuilder builder = new StringBuilder(256);
            // Appending this inserts ToString(), which is the schema Name, or "" when the Name is
            // null.
            builder.Append("Schema{name=").Append(this).Append("; fields={");
            if (Fields.Length > 0) {
                builder.Append("Field{").Append(Fields[0].ToStringWithFields()).Append("}");
                for (int i = 1; i < Fields.Length; i++) {
                    builder.Append(", Field{").Append(Fields[i].ToStringWithFields()).Append("}");
                }
            }
            return builder.Append("}}").ToString();
        }


        /// <summary>
        /// Returns a description of the fields of the schema suitable for subscription to in StreamSQL.  I.e. field names and types, surrounded by parentheses.
        /// </summary>
        /// <returns>A string description of schema fields</returns>
        public string ToHumanString() {
            StringBuilder builder = new StringBuilder(256);
            builder.Append("(");
            if (Fields.Length > 0) {
                builder.Append(Fields[0].ToStringWithFields());
                for (int i = 1; i < Fields.Length; i++) {
                    builder.Append(", ").Append(Fields[i].ToStringWithFields());
                }
            }
            return builder.Append(")").ToString();
        }


        /// <summary>
        /// Provides basically the result of GetName.
        /// </summary>
        /// <returns>A string that's the same as GetName().</returns>
        public override string ToString() {
            return Name ?? "";
        }

        /// <summary>
        /// Returns true if the this schema is the same type as another schema.
        /// This is different from <see cref="Equals"/> because it ignores some features
        /// of Schemas that are not relevant to Tuples.
        /// </summary>
        /// <param name="other">another schema</param>
        /// <returns>true if the schemas describe Tuples of the same profile</returns>
        public bool SameFieldTypes(Schema other) {
            if (this == other) {
                return true;
            }
            if (Fields.Length != other.Fields.Length) {
                return false;
            }

            for (int i = 0; i < Fields.Length; i++) {
                // Only CompleteDataType is compared position by position. Field names may differ.
                if (!Fields[i].CompleteDataType.Equals(other.Fields[i].CompleteDataType)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks whether the given Schema has the same Fields as this Schema.
        /// <para>
        /// This method compares Fields by index: both Schemas must have the same number
        /// of Fields, and each Field must equal the Field at the same index in the other Schema.
        /// </para>
        /// </summary>
        /// <param name="other">The Schema to check against this one.</param>
        /// <returns>True if the Schemas match, false if not</returns>
        public bool SameFieldsAs(Schema other) {
            if (this == other) {
                return true;
            }
            if (Fields.Length != other.Fields.Length) {
                return false;
            }

            for (int i = 0; i < Fields.Length; i++) {
                // This uses Field.Equals, so names and field paths must also match, not only
                // types.
                if (!Fields[i].Equals(other.Fields[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares two Schemas for equality by comparing their hash's.
        /// Note that a hash is calculated from the Fields' name and type as defined
        /// in the Fields, and their order; the Fields are not inspected.
        /// </summary>
        /// <param name="obj">Schema to compare with.</param>
        /// <returns>true if Schema equals the other, false otherwise.</returns>
        public override bool Equals(object obj) {
            // Equality is by content hash alone. The schema Name and field descriptions do not
            // take part.
            return obj != null && obj.GetType() == GetType() 
                && SBUtil.CompareByteArrays(GetHash(), ((Schema)obj).GetHash());
        }

        /// <summary>
        /// Provides Hash code for this object.
        /// </summary>
        /// <returns>Returns Schema hash</returns>
        public override int GetHashCode() {
            if (intHash != 0) {
                return intHash;
            }

            // A computed value of 0 is not remembered, because 0 means "not yet cached" here. Such
            // a schema recomputes the value on every call.
            int hashCode = SBUtil.NotMD5HashCode(GetHash());
            intHash = hashCode;
            return hashCode;
        }


        /// <summary>
        /// Copies this schema.
        /// <para>
        /// The new schema will be an independent copy of this schema so that none of
        /// its internal components will be shared.
        /// </para>
        /// </summary>
        /// <returns>The new schema with the same properties as this schema</returns>
        public virtual object Clone() {
            // The constructor copies each Field, so the clone gets fresh Field objects with its
            // own indices and containing schema. CompleteDataType instances are still shared, not
            // copied.
            return new Schema(Name, Fields);
        }


        private int intHash = 0;
        private byte[] hash;

        /// <summary>
        /// Builds the name map and stamps every field with its position and owning schema.
        /// Dictionary.Add throws on a duplicate name, so a schema with two fields of the same name
        /// cannot be built. The Index and GetFieldIndex results come from here.
        /// </summary>
        private void SetupFields() {
            fieldMap = new Dictionary<string, Field>(Fields.Length);
            for (int i = 0; i < Fields.Length; i++) {
                Field field = Fields[i];
                fieldMap.Add(field.Name, field);
                field.SetIndex(i);
                field.SetContainingSchema(this);
            }
        }

        internal ByteOrder GetByteOrder() {
            return byteOrder;
        }

        private Dictionary<string, Field> fieldMap;

        /// <summary>
        /// Resolves a plain or dotted name. A direct hit in fieldMap comes first, so top-level
        /// names and paths built before are returned at once. For a dotted name the path is split
        /// at its last dot and the left part is resolved recursively. For "a.b.c", "a.b" is
        /// resolved first, then "c" is looked up in the schema of "a.b".
        /// </summary>
        private Field GetFieldHelper(string fieldPathName, bool throwOnError) {
            if (fieldMap.ContainsKey(fieldPathName)) {
                return fieldMap[fieldPathName];
            }
            
            Field field = null;
            int last = fieldPathName.LastIndexOf('.');
            // A name with no dot that is not in fieldMap always throws TupleException, even when
            // throwOnError is false. HasField depends on catching that exception.
            if (last == -1) {
                // top-level non-existent field name
                throw new TupleException(fieldPathName + ": No such field");
            }

            string tupleName = fieldPathName.Substring(last + 1);
            string otherPath = fieldPathName.Substring(0, last);
            Field otherField = GetFieldHelper(otherPath, false);
            if (otherField == null) {
                if (throwOnError) {
                    throw new TupleException(fieldPathName + ": No such field");
                }
                // else leave field null.
            } else {
                // A prefix that exists but is not a tuple throws regardless of throwOnError, so
                // HasField also reports false for a path that runs through a scalar.
                if (DataType.TUPLE != otherField.GetDataType()) {
                    throw new TupleException("Field " + otherPath + " is not a tuple");
                }
                // The last component is looked up in the nested schema, so it resolves against
                // that schema's own fieldMap and may add entries there.
                Field newField = otherField.GetSchema().GetFieldHelper(tupleName, false);
                if (newField != null) {
                    // The capacity argument is only a size hint. The list still grows with the
                    // path depth.
                    List<Field> fullfieldpath = new List<Field>(Schema.UUID_LENGTH);
                    // If otherField is in a Tuple, the rest of the path is
                    // already stored in the pathlessField, so use that instead.
                    // Otherwise start a new path.
                    if (otherField.GetFieldPath() != null) {
                        fullfieldpath.AddRange(otherField.GetFieldPath());
                    }
                    // The parent is added in pathless form, so each path element carries a short
                    // name. Field.Equals compares path elements by Name, so "a.b" and "b" differ
                    // there.
                    fullfieldpath.Add(otherField.ToPathlessField());
                    // Look up the last component (tupleName) to determine
                    // the new (sub)-Schema for the rest of the path.
                    fullfieldpath.Add(newField);
                    // The resulting Field takes its Index, Description and type from the leaf
                    // field, and its name from the joined short names.
                    field = new Field(fullfieldpath);
                    // Resolved paths are cached in this schema's fieldMap. A second lookup of the
                    // same string hits the first branch. Because the map only grows, later calls
                    // return the same Field instance.
                    fieldMap.Add(fieldPathName, field);
                } else {
                    if (throwOnError) {
                        throw new TupleException(fieldPathName + ": No such field");
                    }
                    // else leave field as null.
                }
            }
            // This is null only when throwOnError is false and the prefix or the leaf was not
            // found.
            return field;
        }


        public virtual void Dispose() {
        }
    }
}
