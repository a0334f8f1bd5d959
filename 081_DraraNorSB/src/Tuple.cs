using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;

namespace DraraNor.SB
{
	/// <summary>
	/// An abstract base for records whose typed field values are looked up through a Schema. Fields
	/// can be addressed by name, by index, or by a nested path, and concrete subclasses provide the
	/// storage through the Impl methods.
	/// </summary>
	public abstract class Tuple: ICloneable, IDisposable {

		protected Schema _schema;

		/// <summary>
		/// This is a timestamp sentinel built by OR-ing the interval flag with the sign bit.
		/// </summary>
		public static ulong NULL_TIMESTAMP = unchecked((ulong)(Timestamp.INTERVAL | long.MinValue));

		public const string NULL_STRING = "null";
		internal const char DEFAULT_DELIM = ',';
		internal const char DEFAULT_QUOTE = '"';
		internal const char DEFAULT_LIST_OPEN = '[';
		internal const char DEFAULT_LIST_CLOSE = ']';
		internal const char DEFAULT_TUPLE_OPEN = '(';
		internal const char DEFAULT_TUPLE_CLOSE = ')';

		public abstract Tuple CreateWritableTuple();

        /// <summary>
        /// Serializes a tuple into the given byte stream.  The method returns the number of 
        /// bytes serialized.  If there was an error in serialization, the return value will be -1.
        /// </summary>
        /// <param name="stream">The Stream to be serialized</param>
        /// <param name="byteOrder">Whether the data should be serialized into little endian or big endian</param>
        /// <returns>The number of bytes serialized.  If there was an error in serialization,
        /// the return value will be -1.</returns>
        public abstract int Serialize(Stream stream, ByteOrder byteOrder);

        /// <summary>
        /// Returns a byte array filled with the serialized tuple in the given byte order.
        /// </summary>
        /// <param name="byteOrder">Whether the data should be serialized into little endian or big endian</param>
        /// <returns>byte[] containing serialized data.</returns>
        public abstract byte[] Serialize(ByteOrder byteOrder);

        /// <summary>
        /// Resets all of the fields in this Tuple to null.  If there is a nested Tuple type,
        /// that nested Tuple itself is not reset to null, nor are its contents reset.  In that
        /// case, the nested Tuple itself becomes null and a new Tuple of the same Schema is
        /// created and stored in the field.
        /// </summary>
        public abstract void Clear();

        public abstract void Verify();

        public abstract object Clone();

        public abstract int GetTupleLength();

        protected abstract bool IsNullImpl(Schema.Field field);

        protected abstract bool GetBooleanImpl(Schema.Field field);

        protected abstract int GetIntImpl(Schema.Field field);

        protected abstract long GetLongImpl(Schema.Field field);

        protected abstract double GetDoubleImpl(Schema.Field field);

        protected abstract string GetStringImpl(Schema.Field field);

        protected abstract Timestamp GetTimestampImpl(Schema.Field field);

        protected abstract ByteArrayView GetBlobBufferImpl(Schema.Field field);

        protected abstract Tuple GetTupleImpl(Schema.Field field);

        protected abstract IList<Object> GetListImpl(Schema.Field field);

        protected abstract Function GetFunctionImpl(Schema.Field field);

        protected abstract void SetNullImpl(Schema.Field field);

        protected abstract void SetBooleanImpl(Schema.Field field, bool value);

        protected abstract void SetIntImpl(Schema.Field field, int value);

        protected abstract void SetLongImpl(Schema.Field field, long value);

        protected abstract void SetDoubleImpl(Schema.Field field, double value);

        protected abstract void SetStringImpl(Schema.Field field, string value);

        protected abstract void SetTimestampImpl(Schema.Field field, Timestamp value);

        protected abstract void SetBlobBufferImpl(Schema.Field field, ByteArrayView value);

        protected abstract void SetTupleImpl(Schema.Field field, Tuple value);

        protected abstract void SetListImpl(Schema.Field field, IList<Object> value);

        protected abstract void SetFunctionImpl(Schema.Field field, Function value);

        public Tuple() {
        }

        /// <summary>
        /// A null field, a null intermediate tuple, and an unset value all count as null.
        /// </summary>
        public virtual bool IsNull(Schema.Field field) {
			if (field == null) {
				return true;
			}
			try {
				// Reads never create intermediate tuples. A missing mid-path tuple makes the field
				// report null instead of raising an error.
				Tuple t = ResolveField(field, false);
				if (t == null) {
					return true;
				}
				// The Impl methods address the field inside the resolved nested tuple. They
				// therefore need the field stripped of its path, or it would be resolved a second
				// time against the wrong schema.
				Schema.Field pathlessField = field.ToPathlessField();
				return t.IsNullImpl(pathlessField);
			} catch (NullValueException) {
				return true;
			}
		}

        /// <summary>
        /// Returns true if the field named fieldName is not set
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual bool IsNull(String sFieldName) {
			return IsNull(_schema[sFieldName]);
		}

        /// <summary>
        /// Returns true if the field at index nFieldIndex is not set
        /// </summary>
        /// <param name="nFieldIndex">The index of the field</param>
        public virtual bool IsNull(int nFieldIndex) {
			return IsNull(_schema[nFieldIndex]);
		}

        /// <summary>
        /// Retrieves the value of a field as a boolean.  If the field type is not a boolean a
        /// TupleException is thrown. Retrieving a Tuple or List type as a boolean primitive type
        /// is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual bool GetBoolean(string sFieldName) {
			return GetBoolean(_schema[sFieldName]);
		}

        /// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a boolean.  
        /// If the field type is not a boolean a TupleException is thrown. Retrieving a Tuple 
        /// or List type as a boolean primitive type is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>
        public virtual bool GetBoolean(int nFieldIndex) {
			return GetBoolean(_schema[nFieldIndex]);
		}

        /// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as a boolean.  If 
        /// the field type is not a boolean a TupleException is thrown.  Retrieving a Tuple
        /// or List type as a boolean primitive type is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual bool GetBoolean(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			// A null field along the path makes ResolveField throw NullValueException here,
			// whereas IsNull returns true in that case.
			return t.GetBooleanImpl(field.ToPathlessField());
		}

        /// <summary>
        /// Retrieves the value of a field as an int.  If the field type is not an
        /// int a TupleException is thrown. Retrieving a Tuple or List type as a 
        /// primitive type is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual int GetInt(string sFieldName) {
			return GetInt(_schema[sFieldName]);
		}

        /// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as an int.  
        /// If the field type is not an int a TupleException is thrown. Retrieving a Tuple 
        /// or List type as an int primitive type is unsupported. 
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>
        public virtual int GetInt(int nFieldIndex) {
			return GetInt(_schema[nFieldIndex]);
		}

        /// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as an int.  If the
        /// field type is not an int a TupleException is thrown.  Retrieving a Tuple or List
        /// type as an int primitive type is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual int GetInt(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetIntImpl(field.ToPathlessField());
		}

        /// <summary>
        /// Retrieves the value of a field as a long.  If the field type is not a long
        /// a TupleException is thrown. Retrieving a Tuple or List type as a primitive type
        /// is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual long GetLong(string sFieldName) {
			return GetLong(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a long.  
        /// If the field type is not a long a TupleException is thrown. Retrieving a Tuple 
        /// or List type as a long primitive type is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param> 
        public virtual long GetLong(int nFieldIndex) {
			return GetLong(_schema[nFieldIndex]);
		}

        /// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as a long.  If the
        /// field type is not a long a TupleException is thrown.  Retrieving a Tuple or List
        /// type as a long primitive type is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual long GetLong(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetLongImpl(field.ToPathlessField());
		}

        /// <summary>
        /// Retrieves the value of a field as a double.  If the field type is not a double
        /// a TupleException is thrown. Retrieving a Tuple or List type as a primitive type
        /// is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual double GetDouble(string sFieldName) {
			return GetDouble(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a double.  
        /// If the field type is not a double a TupleException is thrown. Retrieving a Tuple 
        /// or List type as a double primitive type is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param> 
        public virtual double GetDouble(int nFieldIndex) {
			return GetDouble(_schema[nFieldIndex]);
		}

        /// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as a double.  If the
        /// field type is not a double a TupleException is thrown.  Retrieving a Tuple or List
        /// type as a double primitive type is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual double GetDouble(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetDoubleImpl(field.ToPathlessField());
		}


		/// <summary>
        /// Retrieves the value of a field as a String.  If the field type is not a 
        /// String a TupleException is thrown. Retrieving a Tuple or List type is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual string GetString(string sFieldName) {
			return GetString(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a String.  
        /// If the field type is not a String a TupleException is thrown. Retrieving a Tuple 
        /// or List type as a String is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>        
        public virtual string GetString(int nFieldIndex) {
			return GetString(_schema[nFieldIndex]);
		}

		/// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as a String.  If the
        /// field type is not a String a TupleException is thrown.  Retrieving a Tuple or List
        /// type as a String is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual string GetString(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetStringImpl(field.ToPathlessField());
		}

		/// <summary>
        /// Retrieves the value of a field as a Timestamp.  If the field type is not a timestamp
        /// a TupleException is thrown. Retrieving a Tuple or List type is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual Timestamp GetTimestamp(string sFieldName) {
			return GetTimestamp(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a Timestamp.  
        /// If the field type is not a Timestamp a TupleException is thrown. Retrieving a Tuple 
        /// or List type as a Timestamp or long is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>        
        public virtual Timestamp GetTimestamp(int nFieldIndex) {
			return GetTimestamp(_schema[nFieldIndex]);
		}

		/// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as a Timestamp.  If the
        /// field type is not a Timestamp a TupleException is thrown.  Retrieving a Tuple or List
        /// type as a Timestamp or long is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual Timestamp GetTimestamp(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetTimestampImpl(field.ToPathlessField());
		}

		/// <summary>
        /// Retrieves the value of a byte[] field as a ByteArrayView.  If the field type is 
        /// not a blob a TupleException is thrown. Retrieving a Tuple or List type is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual ByteArrayView GetBlobBuffer(string sFieldName) {
			return GetBlobBuffer(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a ByteArrayView.  
        /// If the field type is not a blob a TupleException is thrown. Retrieving a Tuple 
        /// or List type is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>        
        public virtual ByteArrayView GetBlobBuffer(int nFieldIndex) {
			return GetBlobBuffer(_schema[nFieldIndex]);
		}

		/// <summary>
        /// Retrieves the value of this tuple's Field <code>field</code> as a ByteArrayView.  
        /// If the field type is not a blob a TupleException is thrown.  Retrieving a Tuple
        /// type is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual ByteArrayView GetBlobBuffer(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetBlobBufferImpl(field.ToPathlessField());
		}

		/// <summary>
        /// Retrieves the value of a tuple field as a Tuple.  If the field type is not a
        /// Tuple a TupleException is thrown. Retrieving a ByteArrayView or List type is 
        /// unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual Tuple GetTuple(string sFieldName) {
			return GetTuple(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at index <code>nFieldIndex</code> as a Tuple.  
        /// If the field type is not a Tuple a TupleException is thrown. Retrieving a 
        /// ByteArrayView or List type as a Tuple is unsupported. 
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>        
        public virtual Tuple GetTuple(int nFieldIndex) {
			return GetTuple(_schema[nFieldIndex]);
		}

		/// <summary>
        /// Retrieves the value of the tuple's Field <code>field</code> as a Tuple.  If the
        /// field type is not a Tuple a TupleException is thrown.  Retrieving a ByteArrayView
        /// or List type as a Tuple is unsupported.
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual Tuple GetTuple(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetTupleImpl(field.ToPathlessField());
		}

		/// <summary>
        /// Retrieves the value of a list field as a IList&lt;Object&gt;.  If the field type is not
        /// a list a TupleException is thrown.  Retrieving a ByteArrayView or Tuple type as
        /// a list is unsupported.
        /// </summary>
        /// <param name="sFieldName">The name of the field</param>
        public virtual IList<Object> GetList(string sFieldName) {
			return GetList(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of a list field as a IList&lt;Object&gt;.  If the field type is not
        /// a list a TupleException is thrown.  Retrieving a ByteArrayView or Tuple type as
        /// a list is unsupported.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param> 
        public virtual IList<Object> GetList(int nFieldIndex) {
			return GetList(_schema[nFieldIndex]);
		}

		/// <summary>
        /// Retrieves the value of a list field as a IList&lt;Object&gt;.  If the field type is not
        /// a list a TupleException is thrown.  Retrieving a ByteArrayView or Tuple type as
        /// a list is unsupported.
        /// </summary>
        /// <param name="field">Retrieves the value of this tuple's Field <code>field</code>
        /// as an IList&lt;Object&gt;.  If the field type is not a List a TupleException is thrown.
        /// Retrieving a ByteArrayView or Tuple type as an IList&lt;Object&gt; type is unsupported</param>
        public virtual IList<Object> GetList(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			// The list is wrapped read-only, so callers cannot change the tuple's stored list
			// through the returned reference. To change the list, use SetList.
			return new ReadOnlyCollection<Object>(t.GetListImpl(field.ToPathlessField()));
		}

		/// <summary>
        /// Retrieves the value of a field as a Function object.  
        /// </summary>
        /// <param name="sFieldName">The name of the function field</param>
        public virtual Function GetFunction(string sFieldName) {
			return GetFunction(_schema[sFieldName]);
		}

		/// <summary>
        /// Retrieves the value of the field at the given index <c>nFieldIndex</c> as a 
        /// <see cref="Function"/> object. 
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in the tuple</param>        
        public virtual Function GetFunction(int nFieldIndex) {
			return GetFunction(_schema[nFieldIndex]);
		}

		/// <summary>
        /// Retrieves the value of this tuple's Field <c>field</c> as a <see cref="Function"/> object.  
        /// </summary>
        /// <param name="field">A reference to a Field in the tuple's schema</param>
        public virtual Function GetFunction(Schema.Field field) {
			Tuple t = ResolveField(field, false);
			return t.GetFunctionImpl(field.ToPathlessField());
		}

        /// <summary>
        /// Returns the <see cref="Schema"/> object for this tuple.
        /// </summary>
        public virtual Schema Schema
		{
			get
			{
				return GetSchema();
			}
		}

		/// <summary>
        /// Returns the <see cref="Schema"/> object for this tuple.
        /// </summary>
        public virtual Schema GetSchema() {
			return _schema;
		}

        /// <summary>
        /// Returns the Base type value of the field corresponding to <c>field's</c>
        /// name and data type.
        /// </summary>
        /// <param name="field">The <see cref="Schema.Field"/> of the tuple</param>
        public virtual Object GetField(Schema.Field field) {
			// When the path is missing a tuple, ResolveField throws NullValueException, and this
			// method lets it propagate. The catch further down only covers the Impl calls.
			Tuple t = ResolveField(field, false);
			if (t == null) {
				return null;
			}
			Schema.Field pathlessField = field.ToPathlessField();
			// A null field returns null here, before the dispatch, so the typed getters below are
			// only called on set values.
			if (t.IsNullImpl(pathlessField)) {
				return null;
			}
			DataType dt = field.GetDataType();

			try {
				// The data type is dispatched by comparing hash codes against each known type's
				// hash code. This relies on every DataType having a distinct hash code.
				int hashCode = dt.GetHashCode();
				if (hashCode == DataType.STRING.GetHashCode()) {
					return t.GetStringImpl(pathlessField);
				}
				else if (hashCode == DataType.BOOL.GetHashCode()) {
					return t.GetBooleanImpl(pathlessField);
				}
				else if (hashCode == DataType.INT.GetHashCode()) {
					return t.GetIntImpl(pathlessField);
				}
				else if (hashCode == DataType.LONG.GetHashCode()) {
					return t.GetLongImpl(pathlessField);
				}
				else if (hashCode == DataType.DOUBLE.GetHashCode()) {
					return t.GetDoubleImpl(pathlessField);
				}
				else if (hashCode == DataType.TIMESTAMP.GetHashCode()) {
					return t.GetTimestampImpl(pathlessField);
				}
				else if (hashCode == DataType.BLOB.GetHashCode()) {
					// blob (a byte buffer), fall out and return it
					return t.GetBlobBufferImpl(pathlessField);
				}
				else if (hashCode == DataType.TUPLE.GetHashCode()) {
					return t.GetTupleImpl(pathlessField);
				}
				else if (hashCode == DataType.LIST.GetHashCode()) {
					// This returns the list directly from the implementation. Unlike GetList, it
					// does not wrap it read-only.
					return t.GetListImpl(pathlessField);
				}
				else if (hashCode == DataType.FUNCTION.GetHashCode()) {
					return t.GetFunctionImpl(pathlessField);
				}

			} catch (NullValueException) {
				return null;
			}
			// This is only reached when the data type matches none of the known types. Null values
			// have already returned above.
			throw new DraraNorException("Tuple.GetField: Unknown data type for Field");
		}


		/// <summary>
        /// Retrieves the value of the field in a tuple of the type declared in the 
        /// the schema.  We return an Object because we can't return native types like 
        /// (int, double, etc).<br></br>
        /// String fields appear as System.String objects.<br></br>
        /// Boolean fields appear as System.Boolean objects.<br></br>
        /// Int fields appear as System.Int32 objects.<br></br>
        /// Long fields appear as System.Int64 objects.<br></br>
        /// Timestamp fields appear as <see cref="Timestamp"/> objects.<br></br>
        /// Double fields appear as System.Double objects.<br></br>
        /// Blob fields appear as a <see cref="ByteArrayView"/> objects.<br></br>
        /// Nested <see cref="Tuple"/> fields appear as <see cref="Tuple"/> objects.<br></br>
        /// List fields appear as <see cref="IList{Object}"/> objects.
        /// </summary>
        /// <returns>
        /// The value of the field
        /// </returns>
        /// <param name='nFieldIndex'>
        /// positional field index of the field whose value we
        /// want to retrieve from this tuple the schema.
        /// </param>
        /// <exception cref='DraraNor.SB.IndexOutOfBoundsException'>
        /// TupleException may be thrown if nFieldIndex is &gt;=
        /// getFieldCount()
        /// </exception>
        public virtual Object GetField(int nFieldIndex) {
			return GetField(Schema[nFieldIndex]);
		}

		/// <summary>
        /// Gets the field.
        /// </summary>
        /// <returns>The field.</returns>
        /// <param name="sFieldName">S field name.</param>
        public virtual Object GetField(string sFieldName) {
			return GetField(Schema[sFieldName]);
		}
		/// <summary>
        /// Sets the field referenced by <c>field</c> to null.  This method
        /// does not create a missing mid-path tuple in the schema, it just 
        /// returns immediately if one is found.
        /// </summary>
        /// <param name="field">Reference to the field within this tuple</param>
        public virtual void SetNull(Schema.Field field) {
			// Resolving with createIfNull true builds any missing intermediate tuples just so this
			// method can write a null.
			Tuple resolvedTuple;
			try {
				resolvedTuple = ResolveField(field, true);
			} catch (NullValueException) {
				// if a mid-path tuple is missing, then we don't need to set anything to null 
				return;
			}
			Schema.Field pathlessField = field.ToPathlessField();
			resolvedTuple.SetNullImpl(pathlessField);
		}

		/// <summary>
        /// Sets the field with the name <c>sName</c> to null, or leaves
        /// it null.  This form of the method verifies that any intermediate 
        /// tuples involved in path resolution have been created with default 
        /// values.
        /// </summary>
        /// <param name="sName">The name of the field in this tuple to set 
        /// to null</param>
        public virtual void SetNull(String sName) {
			SetNull(Schema[sName]);
		}

		/// <summary>
        /// Sets the field at the given index to null, or leaves it null.
        /// </summary>
        /// <param name="nFieldIndex">The index of the field in this tuple to set to 
        /// null</param>
        public virtual void SetNull(int nFieldIndex) {
			SetNull(Schema[nFieldIndex]);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to value.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">The value to set it to</param>
        public virtual void SetBoolean(string sFieldName, bool value) {
			SetBoolean(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetBoolean(int nFieldIndex, bool value) {
			SetBoolean(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema.
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetBoolean(Schema.Field field, bool value) {
			// The setters create any missing intermediate tuples along the path before they store
			// the value.
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetBooleanImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetInt(string sFieldName, int value) {
			SetInt(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetInt(int nFieldIndex, int value) {
			SetInt(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetInt(Schema.Field field, int value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetIntImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetLong(string sFieldName, long value) {
			SetLong(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetLong(int nFieldIndex, long value) {
			SetLong(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetLong(Schema.Field field, long value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetLongImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetDouble(string sFieldName, double value) {
			SetDouble(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetDouble(int nFieldIndex, double value) {
			SetDouble(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetDouble(Schema.Field field, double value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetDoubleImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetString(string sFieldName, string value) {
			SetString(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetString(int nFieldIndex, string value) {
			SetString(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetString(Schema.Field field, string value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetStringImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetTimestamp(string sFieldName, Timestamp value) {
			SetTimestamp(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetTimestamp(int nFieldIndex, Timestamp value) {
			SetTimestamp(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetTimestamp(Schema.Field field, Timestamp value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetTimestampImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetBlobBuffer(string sFieldName, ByteArrayView value) {
			SetBlobBuffer(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetBlobBuffer(int nFieldIndex, ByteArrayView value) {
			SetBlobBuffer(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetBlobBuffer(Schema.Field field, ByteArrayView value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			// The view is copied before it is stored, so later changes to the caller's buffer do
			// not reach the tuple.
			t.SetBlobBufferImpl(pathlessField, value.Copy());
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetBlobBuffer(string sFieldName, byte[] value) {
			SetBlobBuffer(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetBlobBuffer(int nFieldIndex, byte[] value) {
			SetBlobBuffer(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetBlobBuffer(Schema.Field field, byte[] value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			// The array is cloned before it is wrapped, so later changes to the caller's array do
			// not reach the tuple.
			ByteArrayView bav = ByteArrayView.MakeView((byte[])value.Clone());
			t.SetBlobBufferImpl(pathlessField, bav);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetTuple(string sFieldName, Tuple value) {
			SetTuple(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetTuple(int nFieldIndex, Tuple value) {
			SetTuple(Schema[nFieldIndex], value);
		}


		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetTuple(Schema.Field field, Tuple value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetTupleImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetList(string sFieldName, IList<Object> value) {
			SetList(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetList(int nFieldIndex, IList<Object> value) {
			SetList(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema.
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetList(Schema.Field field, IList<Object> value) {
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetListImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field named by <c>sFieldName</c> to the value <c>value</c>.
        /// </summary>
        /// <param name="sFieldName">Name of the field to set</param>
        /// <param name="value">Value to set it to</param>
        public virtual void SetFunction(string sFieldName, Function value) {
			SetFunction(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field at index <c>nFieldIndex</c> to the value
        /// <c>value</c>.
        /// </summary>
        /// <param name="nFieldIndex">Zero-based index of the field to set</param>
        /// <param name="value">The value to set this field to</param>
        public virtual void SetFunction(int nFieldIndex, Function value) {
			SetFunction(Schema[nFieldIndex], value);
		}

		/// <summary>
        /// Sets the value of the field <c>field</c> in this tuple.  Note that 
        /// <c>field</c> may be a "root" field or a "path" field within this tuple's 
        /// schema.
        /// </summary>
        /// <param name="field">Field to be set</param>
        /// <param name="value">Value to set it to. This should be a <see cref="Function"/>
        /// object.
        /// </param>
        public virtual void SetFunction(Schema.Field field, Function value) {
			// The function's complete data type must match the field exactly. The check runs
			// before path resolution, so a mismatch does not create any intermediate tuples.
			if (!field.GetCompleteDataType().Equals(value.CDT)) {
				throw new TupleException(string.Format("Provided function of type {0} does not match field of type {1}", value.CDT, field.GetCompleteDataType()));
			}
			Tuple t = ResolveField(field, true);
			Schema.Field pathlessField = field.ToPathlessField();
			t.SetFunctionImpl(pathlessField, value);
		}

		/// <summary>
        /// Sets the field referenced by <c>field</c> to value.
        /// </summary>
        /// <param name="field">Reference to the field within this tuple</param>
        /// <param name="value">The value to be set for the field in <c>field</c>
        /// </param>
        public virtual void SetField(Schema.Field field, Object value) {
			// Null input means "clear the field", whatever the field's type, so none of the type
			// conversions below ever sees null.
			if (value == null) {
				SetNull(field);
				return;
			}
			DataType dt = field.GetDataType();

			int hashCode = dt.GetHashCode();
			if (hashCode == DataType.STRING.GetHashCode()) {
				// For string fields, byte arrays are decoded with the library's shared encoding.
				// Any other object is stored through ToString().
				if (SBUtil.IsByteArray(value)) {
					value = SBUtil.Encoding.GetString((byte[])value);
				}
				SetString(field, value.ToString());
				return;
			}
			else if (hashCode == DataType.BOOL.GetHashCode()) {
				if (value.GetType().Equals(Type.GetType("System.Boolean"))) {
					SetBoolean(field, (bool)value);
				}
				else {
					// make it lowercase and make sure it's "true" or "yes" or "false" or "no", otherwise throw
					string sBool = value.ToString();
					// Boolean text is accepted case-insensitively, but only as true, yes, false or
					// no. For example "Yes" sets true and "1" throws.
					sBool = sBool.ToLowerInvariant();
					if (sBool.Equals("true") || sBool.Equals("yes")) {
						SetBoolean(field, true);
						return;
					}
					else {
						if (sBool.Equals("false") || sBool.Equals("no")) {
							SetBoolean(field, false);
							return;
						}
					}
					throw new TupleException("Invalid boolean value " + value);
				}
			}
			else if (hashCode == DataType.INT.GetHashCode()) {
				if (value.GetType().Equals(Type.GetType("System.Int32"))) {
					SetInt(field, (int)value);
				}
				else {
					// this is dicey, but we still have to do it
					try {
						// Values that are not Int32 go through their text form. A long such as 5L
						// parses as 5, while 3.5 or a value beyond the Int32 range throws and is
						// rethrown as TupleException.
						SetInt(field, Int32.Parse(value.ToString()));
					} catch (Exception e) {
						throw new TupleException("Tuple.SetField(): unable to convert into an integer: " + e.Message);
					}
				}
			}
			else if (hashCode == DataType.LONG.GetHashCode()) {
				if (value.GetType().Equals(Type.GetType("System.Int64"))) {
					SetLong(field, (long)value);
				}
				else {
					// this is dicey, but we still have to do it
					try {
						SetLong(field, Int64.Parse(value.ToString()));
					} catch (Exception e) {
						throw new TupleException("Tuple.SetField(): unable to convert into a long: " + e.Message);
					}
				}
			}
			else if (hashCode == DataType.DOUBLE.GetHashCode()) {
				if (value.GetType().Equals(Type.GetType("System.Double"))) {
					SetDouble(field, (double)value);
				}
				else {
					// this is dicey, but we still have to do it
					try {
						// This parse uses the current culture, so a decimal separator that does
						// not match the current locale fails or is misread.
						SetDouble(field, Double.Parse(value.ToString()));
					} catch (Exception e) {
						throw new TupleException("Tuple.SetField(): unable to convert into a double: " + e.Message);
					}
				}
			}
			else if (hashCode == DataType.TIMESTAMP.GetHashCode()) {
				if (value.GetType().Equals(Type.GetType("DraraNor.SB.Timestamp"))) {
					SetTimestamp(field, (Timestamp)value);
				}
				else if (value.GetType().Equals(Type.GetType("System.DateTime"))) {
                    SetTimestamp(field, new Timestamp((DateTime)value));
				}
				else if (value.GetType().Equals(Type.GetType("System.String"))) {
                    // A string is parsed as a timestamp. It is not treated as a number of seconds.
                    SetTimestamp(field, Timestamp.FromString(value.ToString()));
				}
				else if (Implements(value, "System.IConvertible")) {
					// this is dicey, but we still have to do it - this should handle all 
					// the major types
					SetTimestamp(field, Timestamp.Secs(Timestamp.INTERVAL,
					             ((IConvertible)value).ToDouble(NumberFormatInfo.CurrentInfo)));
				}
				else {
					// if these other things didn't work, just go for a parse-based method 
					SetTimestamp(field, Timestamp.FromString(value.ToString()));
				}
			}
			else if (hashCode == DataType.BLOB.GetHashCode()) {
				if (value.GetType().Equals(Type.GetType("System.Byte[]"))) {
					SetBlobBuffer(field, (byte[])value);
				}
				else if (value.GetType().Equals(Type.GetType("DraraNor.SB.ByteArrayView"))) {
					SetBlobBuffer(field, (ByteArrayView)value);
				}
				else if (value.GetType().Equals(Type.GetType("System.String"))) {
	                // Strings stored into a blob field are encoded with the same shared encoding
	                // that string fields use to decode byte arrays.
	                SetBlobBuffer(field, SBUtil.Encoding.GetBytes((string)value));
				}
				else {
					throw new TupleException(string.Format("Tuple.SetField(): Unable to convert value of type '{0}' into Blob", value.GetType()));
				}
			}
			else if (hashCode == DataType.TUPLE.GetHashCode()) {
				if (typeof(Tuple).IsAssignableFrom(value.GetType())) {
					SetTuple(field, (Tuple)value);
				}
				else {
					throw new TupleException(string.Format("Tuple.SetField(): Unable to convert value of type '{0}' into Tuple", value.GetType()));
				}
			}
			else if (hashCode == DataType.LIST.GetHashCode()) {
				// Only values assignable to IList<Object> are accepted. A typed list such as
				// List<int> does not qualify and throws.
				if (typeof(IList<Object>).IsAssignableFrom(value.GetType())) {
					SetList(field, (IList<Object>)value);
				}
				else {
					throw new TupleException(string.Format("Tuple.SetField(): Unable to convert value of type '{0}' into an IList<Object>", value.GetType()));
				}
			}
			else if (hashCode == DataType.FUNCTION.GetHashCode()) {
				if (typeof(Function).IsAssignableFrom(value.GetType())) {
					SetFunction(field, (Function)value);
				}
				else {
					throw new TupleException(string.Format("Tuple.SetField(): Unable to convert value of type '{0}' into Tuple", value.GetType()));
				}
			}
			else {
				throw new TupleException(string.Format("Tuple.SetField(): Unknown field type '{0}'", dt));
			}
		}

		/// <summary>
        /// Sets the field referenced by <c>sFieldName</c> to value.
        /// </summary>
        /// <param name="sFieldName">Name of the field to be set</param>
        /// <param name="value">The value to be set for the field <c>sFieldName</c>
        /// </param>
        public virtual void SetField(string sFieldName, Object value) {
			SetField(Schema[sFieldName], value);
		}

		/// <summary>
        /// Sets the field for the field at index <c>nFieldIndex</c> to value.
        /// </summary>
        /// <param name="nFieldIndex">Index of the field to be set</param>
        /// <param name="value">The value to be set for this field</param>
        public virtual void SetField(int nFieldIndex, Object value) {
			SetField(Schema[nFieldIndex], value);
		}


		//---------------- implemented methods -----------------------------

		/// <summary>
        /// Returns true if obj is a tuple with a Schema equal to this tuple's schema and
        /// all the fields in the supplied tuple have the same values as corresponding
        /// fields in this tuple.
        /// </summary>
        public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			Tuple srcTuple = obj as Tuple;
			if (srcTuple == null) {
				return false;
			}

			// if both tuples are without schema, they are considered equal
			if (Schema == null && srcTuple.Schema == null) {
				return true;
			}

			// by this time, at most one of srcTuple.schema and this.schema is null
			if (Schema == null || srcTuple.Schema == null) {
				// well, they're not both null, otherwise we would have exited already
				return false;
			}

			// OK we have two non-null tuples with non-null schemas
			// if the input doesn't have the same schema, then they can't be the same either
			if (!Schema.Equals(srcTuple.Schema)) {
				return false;
			}

			// Now check each field in turn
			for (int idx = 0; idx < Schema.Fields.Length; idx++) {
				Schema.Field thisField = Schema.Fields[idx];
				Schema.Field otherField = srcTuple.Schema.Fields[idx];
				if (IsNull(thisField) && srcTuple.IsNull(otherField)) {
					continue;
				}
				else if (IsNull(thisField) || srcTuple.IsNull(otherField)) {
					return false;
				}
				else {
					// null values have already been handled above
					Object thisVal = GetField(thisField);
					Object otherVal = srcTuple.GetField(otherField);
					// Lists are compared element by element. Every other type falls back to the
					// value's own Equals.
					if (!CompareElement(thisVal, otherVal, thisField.CompleteDataType)) {
						return false;
					}
				}
			}
			// if we're currently successful in any comparison, then the
			// two tuples appear to be equal
			return true;
		}

		/// <summary>
        /// This calculates the hashCode based on the hashCode of each value in the tuple.
        /// </summary>
        public override int GetHashCode() {
			// This combines the field hashes with the usual 17/31 scheme, and null fields add 0.
			// For fields with hashes 5 and 7 the result is (17*31+5)*31+7 = 16499.
			int nFields = (int)GetSchema().GetNumFields();

			int result = 17;

			for (int i = 0; i < nFields; ++i) {
				Object fieldVal = GetField(i);
				int c = HashElement(fieldVal, GetSchema()[i].CompleteDataType);
				result = 31 * result + c;
			}

			return result;
		}

		/// <summary>
        /// Converts <c>this</c> to its string representation, using the 
        /// specified delimiter character to separate field values in the 
        /// string.
        /// </summary>
        /// <param name="sDelimiter">The character to use to separate field values 
        /// in the resulting string</param>
        /// <returns>String representing this tuple</returns>
        public virtual string ToDelimitedString(string sDelimiter) {
			// A null or empty delimiter falls back to a comma. Only the first character of a
			// longer delimiter is used.
			if (string.IsNullOrEmpty(sDelimiter)) {
				sDelimiter = DEFAULT_DELIM.ToString();
			}
			return ToString(sDelimiter[0], DEFAULT_QUOTE, NULL_STRING, false);
		}

		/// <summary>
        /// This method returns a string representation of the tuple's fields according to
        /// specifications supplied by the parameters
        /// </summary>
        public virtual string ToString(char cDelimiter, char cQuote, string sNullString, bool bVerbose) {
			try {
				StringBuilder strBld = new StringBuilder(256);
				Schema.Field[] schemaFields = _schema.Fields;
				int fieldCt = schemaFields.Length;
				// put a ( as the first character if we're verbose
				if (bVerbose) {
					strBld.Append(DEFAULT_TUPLE_OPEN);
				}

				for (int idx = 0; idx < fieldCt; idx++) {
					Schema.Field field = schemaFields[idx];
					// first, append a delimiter character if this is not the first thing
					// in the string we append
					if (idx > 0) {
						strBld.Append(cDelimiter);
					}

					// append the name of the field if we're verbose
					if (bVerbose) {
						// In verbose mode field names go through CSV quoting, so a name containing
						// the delimiter or the quote character is quoted.
						WriteCSVString(strBld, cDelimiter, cQuote, false, field.Name).Append("=");
					}

					// now handle the value
					bool fieldIsString;
					if (bVerbose) {
						// if we're verbose, we need to know if we are accessing a string right now
						fieldIsString = DataType.STRING.Equals(field.DataType);
					}
					else {
						fieldIsString = false;
					}
					// NULL CHECK
					if (IsNull(field)) {
						strBld.Append(sNullString);
					}
					else {
						Object fieldVal = GetField(field);
						WriteFieldValue(strBld, cDelimiter, cQuote, bVerbose, sNullString, field.CompleteDataType, fieldVal);
					}
				}

				// put a ) as the last character if we're verbose
				if (bVerbose) {
					strBld.Append(DEFAULT_TUPLE_CLOSE);
				}
				// Nested tuple and list values are written by WriteFieldValue. In non-verbose
				// mode, string values are not quoted or escaped.
				return strBld.ToString();
			} catch (TupleException) {
				// Don't ever want a TupleException here.
				return "(invalid tuple)";
			}
		}

		/// <summary>
        /// Returns a String version of the data in the tuple, using the given delimiter,
        /// quote character and null string.
        /// </summary>
        public virtual string ToString(char cDelimiter, char cQuote, string sNullString) {
			return ToString(cDelimiter, cQuote, sNullString, false);
		}

		/// <summary>
        /// Returns a String version of the data in the tuple using the default null string.
        /// </summary>
        public virtual string ToString(char cDelimiter, char cQuote) {
			return ToString(cDelimiter, cQuote, NULL_STRING, false);
		}

		/// <summary>
        /// This method returns the canonical representation of the tuple, equal to
        /// <code>ToString(',', '"', NULL_STRING, false)</code>
        /// </summary>
        public override String ToString() {

			return ToString(DEFAULT_DELIM, DEFAULT_QUOTE, NULL_STRING, false);
		}

        /// <summary>
        /// Returns if the tuple is read only. Read-only tuples are immutable.
        /// </summary>
        /// <returns><c>true</c>, if the tuple is read only, <c>false</c> otherwise.</returns>
		public virtual bool IsReadOnly() {
			// The base class is always writable. Subclasses may override this.
			return false;
		}

		/// <summary>
        /// Used where the user has asked for the value contained in a Field which might be in
        /// a Schema or <see cref="Schema.Field"/> whose path leads to a nested <see cref="Tuple"/>.
        /// This method resolves the path and returns the inner-most nested Tuple containing the
        /// field.
        /// </summary>
        /// <exception cref="TupleException"> Any exceptions at the operation level are thrown as TupleException.</exception>
        protected Tuple ResolveField(Schema.Field field, bool createIfNull) {
			List<Schema.Field> fieldPath = field.GetFieldPath();

			if (fieldPath == null) {
				// must be a reference into us
				if (!ReferenceEquals(_schema, field.GetContainingSchema()) && !_schema.Equals(field.GetContainingSchema())) {
					throw new IllegalArgumentException("Trying to access a tuple's field using" +
                                             " a field that's not part of the tuple's schema");
				}
                return this;
			}
			else {
				Tuple retrievedTuple = this;

				// Each element of the field path is a tuple-typed field inside the tuple reached
				// so far. The walk descends one level per element, and the last tuple it reaches
				// is the one that holds the leaf field.
				for (int i = 0; i < fieldPath.Count; i++) {
					Schema.Field originalField = fieldPath[i];

					if (retrievedTuple.IsNull(originalField)) {
						// just return if we're not supposed to create
						if (createIfNull) {
							try {
								// On a write, a null intermediate tuple is replaced by a fresh
								// tuple of that field's schema. The rest of the path can then be
								// filled in, so one call to a setter can build a whole chain of
								// nested tuples.
								retrievedTuple.SetTuple(originalField, originalField.Schema.CreateTuple());
							} catch (TupleException e) {
								throw new Exception("Internal error: Exception while trying to create a nested" + " tuple during field path resolution", e);
							}
						} else {
							// The error path only lists the elements before position i, so the
							// field that turned out null is not part of it. For a path a.b.c that
							// stops at c (i = 2), the message names "a.b".
							string errPath = fieldPath[0].Name;
							for (int j = 1; j < i; j++) {
								errPath = errPath + '.' + fieldPath[j].Name;
							}
							// Readers catch NullValueException, either to report null or to return
							// null. SetNull catches it to do nothing, because it resolves with
							// createIfNull true and that path never throws this exception.
							throw new NullValueException("Encountered a null value in field " + errPath);
						}
					}

					try {
						// This recursive GetTuple goes through ResolveField again, but
						// originalField is a field of retrievedTuple's own schema, so the inner
						// call takes the path-less branch.
						retrievedTuple = retrievedTuple.GetTuple(originalField);
					} catch (TupleException e) {
						throw new Exception("Internal error: Exception while trying to fetch a non-null nested tuple" + " during field path resolution", e);
					}
				}
				// we get to return the last Tuple resolved in the path
				return retrievedTuple;
			}
		}

		/// <summary>
        /// Returns true if the type of <c>obj</c> implements the interface named <c>sTypeName</c>.
        /// </summary>
        protected bool Implements(Object obj, string sTypeName) {
			try {
				// The interface is matched by its full type name, compared as a string to
				// Type.ToString(). A generic interface must therefore be named exactly as ToString
				// prints it.
				TypeFilter tp = new TypeFilter(InterfaceFilter);
				Type[] it = obj.GetType().FindInterfaces(tp, sTypeName);
				// Any failure, including a null obj, counts as "does not implement".
				return it.Length >= 1;
            } catch (Exception) {
				// anything is grounds for declaring it doesn't implement, including an infrastructure break
				return false;
			}
		}

		protected static bool InterfaceFilter(Type type, object criterion) {
			string sTypeName = criterion.ToString();
			return type.ToString().Equals(sTypeName);
		}

		/// <summary>
        /// Write the specified string in proper CSV-format to the StringBuilder.
        /// </summary>
        private StringBuilder WriteCSVString(StringBuilder buf, char delimChar, char quoteChar,
                                             bool needQuote, string value) {
			int len = value.Length;
			if (len > 0) {
				// Leading or trailing whitespace forces quoting, so readers do not trim it away.
				if (char.IsWhiteSpace(value[0]) || char.IsWhiteSpace(value[len - 1])) {
					needQuote = true;
				}
			}
			int bufStart;
			if (needQuote) {
				buf.Append(quoteChar);
				bufStart = -1;
			} else {
				// Quoting may only turn out to be needed partway through the value. The start
				// position is remembered so that the opening quote can be inserted there
				// afterwards.
				bufStart = buf.Length;
			}

			for (int i = 0; i < len; i++) {
				char ch = value[i];
				if (ch == delimChar) {
					// just need to use this to determine if we have to quote
					needQuote = true;
				} else if (ch == quoteChar) {
					// An embedded quote character is doubled. For example, a"b becomes "a""b".
					needQuote = true;
					// double the quote character
					buf.Append(ch);
				}

				buf.Append(ch);
			}

			if (needQuote) {
				if (bufStart != -1) {
					buf.Insert(bufStart, quoteChar);
				}
				buf.Append(quoteChar);
			}

			return buf;
		}

		/// <summary>
        /// Given a <see cref="StringBuilder"/>, a <see cref="CompleteDataType"/> and an <see cref="Object"/> this
        /// method writes the value of the object to the string builder.
        /// This function is used internally to implement convenience methods in the Tuple interface.
        /// </summary>
        private StringBuilder WriteFieldValue(StringBuilder sb, char delim, char quote, bool verbose,
                                              string nullString, CompleteDataType cdt, Object obj) {
			if (obj == null) {
				sb.Append(nullString);
				return sb;
			}

			// BOOL is lowercased so the output reads true or false, matching what SetField
			// accepts.
			switch (cdt.DataType.EnumValue) {
				case DataType.EnumVal.INT:
				case DataType.EnumVal.DOUBLE:
				case DataType.EnumVal.STRING:
				case DataType.EnumVal.TIMESTAMP:
				case DataType.EnumVal.LONG:
					// no worries - the toString works fine here.
					sb.Append(obj.ToString());
					break;
				case DataType.EnumVal.BOOL:
					sb.Append(obj.ToString().ToLowerInvariant());
					break;
				case DataType.EnumVal.BLOB:
					// Blobs are written in base 16.
					sb.Append(((ByteArrayView)obj).ToString(16));  // on tuple return in hex format
					break;
				case DataType.EnumVal.TUPLE: {
						// no worries, just recurse
						sb.Append(DEFAULT_TUPLE_OPEN);
						// Nested tuples are wrapped in parentheses even in non-verbose mode, so
						// their fields do not merge with the outer ones. In verbose mode the
						// recursive call adds its own parentheses as well.
						sb.Append(((Tuple)obj).ToString(delim, quote, nullString, verbose));
						sb.Append(DEFAULT_TUPLE_CLOSE);
						break;
					}
				case DataType.EnumVal.LIST: {
						IList<Object> list = (IList<Object>)obj;
						sb.Append(DEFAULT_LIST_OPEN);
						for (int idx = 0; idx < list.Count; idx++) {
							if (idx > 0) {
								sb.Append(delim);
							}
							// Each element is written with the list's element type, which allows
							// lists of lists and lists of tuples.
							WriteFieldValue(sb, delim, quote, verbose, nullString, cdt.ElementType, list[idx]);
						}
						sb.Append(DEFAULT_LIST_CLOSE);
						break;
					}
				case DataType.EnumVal.FUNCTION: {
						sb.Append(JSONUtil.FunctionToJSONString((Function)obj, JSONUtil.Options.IncludeNulls));
						break;
					}
				default:
					throw new IllegalArgumentException("Unknown DataType " + cdt.DataType?.ToString());
			}
			return sb;
		}

		/// <summary>
        /// Compares two elements of a tuple, given their CDT
        /// </summary>
        private bool CompareElement(object lVal, object rVal, CompleteDataType cdt) {
			// This reference check covers the case where both values are null, and the case where
			// both are the same object.
			if (lVal == rVal) {
				return true;
			}
			if ((lVal == null && rVal != null) || (lVal != null && rVal == null)) {
				return false;
			}
			// This compares reference identity with the LIST type instance. That works only if
			// each data type exists as a single shared instance.
			if (ReferenceEquals(cdt.DataType, DataType.LIST)) {
				if (!CompareLists(lVal, rVal, cdt.ElementType)) {
					return false;
				}
			} else {
				if (!lVal.Equals(rVal)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
        /// Compares the contents of two matching IList objects
        /// </summary>
        private bool CompareLists(object lObj, object rObj, CompleteDataType elementType) {
			// Both values must be IList<Object>. A value of any other list type makes the cast
			// throw.
			IList<Object> lList = (IList<Object>)lObj;
			IList<Object> rList = (IList<Object>)rObj;

			if (lList.Count != rList.Count) {
				return false;
			}
			for (int i = 0; i < lList.Count; i++) {
				if (!CompareElement(lList[i], rList[i], elementType)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
        /// Hashes an element of a tuple, given its CDT, consistently with CompareElement
        /// </summary>
        private int HashElement(object val, CompleteDataType cdt) {
			if (val == null) {
				return 0;
			}
			if (ReferenceEquals(cdt.DataType, DataType.LIST)) {
				int h = 17;
				foreach (object o in (IList<Object>)val) {
					h = 31 * h + HashElement(o, cdt.ElementType);
				}
				return h;
			}
			return val.GetHashCode();
		}

		// IDisposable interface
		public virtual void Dispose() {
		}
	} // class Tuple
}
