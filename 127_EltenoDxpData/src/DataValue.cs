using System;
using System.ComponentModel;
using System.Text;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
/// <summary>
/// Represents a data value.
/// </summary>
[ApiVersion("2.0")]
  public abstract class DataValue
    
  {
    /// <summary>
    /// Gets the data type of this data value.
    /// </summary>
    /// <seealso cref="DataType"/>
    public abstract DataType DataType { [ApiVersion("3.1.0")] get; }

#pragma warning disable 612,618
    /// <summary>
    /// Gets the error value. If none exits a default error value is returned.
    /// </summary>
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract DataErrorValue DataError { [ApiVersion("3.1.0")] get; [ApiVersion("3.1.0")] set; }
#pragma warning restore 612,618

    /// <summary>
    /// Gets a value indicating whether the value of the current <see cref="DataValue"/> object is <c>null</c>.
    /// </summary>
    /// <returns><c>True</c> if the value is <c>null</c> - otherwise <c>false</c>.</returns>
    public abstract bool IsNullValue { [ApiVersion("3.1.0")] get; }

    /// <summary>
    /// Gets a value indicating whether the value of the current <see cref="DataValue"/> object has a valid value.
    /// </summary>
    /// <returns><c>True</c> if the value is an valid value - otherwise <c>false</c>.</returns>
    public abstract bool HasValidValue { [ApiVersion("3.1.0")] get; }
#pragma warning restore 612,618

#pragma warning disable 612,618
    /// <summary>
    /// Gets a value indicating whether the value of the current <see cref="DataValue"/> object has an error value.
    /// </summary>
    /// <returns><c>True</c> if the value is an error value - otherwise <c>false</c>.</returns>
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public abstract bool HasDataError { [ApiVersion("3.1.0")] get; }
#pragma warning restore 612,618


    /// <summary>
    /// Gets a value indicating whether the value is a valid value (defined or, eventually,
    /// <c>null</c>) or an error value.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("Use the HasValidValue property.")]
    public abstract bool IsValid { [ApiVersion("2.0")] get; [ApiVersion("2.0")] set; }


    /// <summary>
    /// Gets a value indicating whether the value is an error value as
    /// opposed to a valid value (defined or, vacuously, <c>null</c>). If the value
    /// is an error value, the <see cref="ErrorValue"/> property holds a
    /// <see cref="DataErrorValue"/> instance, otherwise <see cref="ErrorValue"/>
    /// is <c>Null</c>.
    /// 
    /// To set this value, set the <see cref="ErrorValue"/> property.
    /// </summary>
    [Obsolete("Use the HasDataError property.")]
    public abstract bool IsError { [ApiVersion("2.1.0")] get; }

    /// <summary>
    /// Gets or sets the error value, describing what error occured
    /// when the actual value could not be computed. Only used
    /// when <see cref="IsError"/> is <c>True</c>.
    /// 
    /// Setting the <see cref="ErrorValue"/> property to a <see cref="DataErrorValue"/> instance
    /// converts the <see cref="DataValue"/>'s state into
    /// error mode, regardless of the <see cref="IsError"/> property's value.
    /// Setting the property to <c>null</c> leaves the <see cref="DataValue"/>
    /// in non-error mode, regardless of the <see cref="IsError"/> property's
    /// value. Retrieving the <see cref="ErrorValue"/> property value when <see cref="IsError"/> is
    /// <c>False</c> returns <c>null</c>.
    /// </summary>
    [Obsolete("Use the DataError property.")]
    public abstract DataErrorValue ErrorValue { [ApiVersion("2.1.0")] get; [ApiVersion("2.1.0")] set; }


    /// <summary>
    /// Gets the index of the row that this <see cref="DataValue"/> was last retrieved for.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("Consider using a DataRowCursor2.")]
    public abstract int Index { [ApiVersion("2.0")] get; }






    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance of the same run-time type.
    /// </summary>
    /// <returns>The new data value.</returns>
    [ApiVersion("2.0")]
    public abstract DataValue Clone();

    /// <summary>
    /// Assigns values from a source data value.
    /// Copies the current value, valid flag, error state and error value from the source object to this instance.
    /// </summary>
    /// <param name="other">The source data value.</param>
    [ApiVersion("3.1.0")]
    public abstract void AssignFrom(DataValue other);

    /// <summary>
    /// Sets the value reference to null and put the data value into the null state.
    /// This means that the data value value hasn't got a valid value, the error state is cleared
    /// and the error value reference is set to null as well.
    /// </summary>
    [ApiVersion("3.1.0")]
    public abstract void SetNullValue();


    /// <summary>
    /// Gets the value of this object as a boxed object.
    /// </summary>
    /// <returns>Returns the value of this object.</returns>
    [Protected]
    internal abstract object GetBoxedValue();



    /// <summary>
    /// Sets the value of this object.
    /// </summary>
    /// <param name="value">The new value.</param>
    [Protected]
    internal abstract void SetBoxedValue(object value);


    [DoNotUseOutsideAssembly]
    [Protected]
    internal DataValue()
    {
    }
    
    /// <summary>
    /// Gets or sets the valid value.
    /// 
    /// Getting the <see cref="ValidValue"/> property returns the stored
    /// value instance.
    /// 
    /// If <see cref="IsNullValue"/> is <c>True</c> or <see cref="HasDataError"/> is <c>True</c>, the return
    /// value is the type's default value.
    /// 
    /// [Setting the <see cref="ValidValue"/> property stores the value instance
    /// to be returned from the data value. The <see cref="HasValidValue"/> property is then 
    /// set to <c>True</c>, regardless of its current
    /// value. If the passed value is null, a <see cref="ArgumentNullException"/> exception will be thrown.]
    /// </summary>
    public object ValidValue
    {
      [ApiVersion("3.1.0")]
      get
      {
        return GetBoxedValue();
      }

      [ApiVersion("3.1.0")]
      set
      {
        SetBoxedValue(value);
      }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("Use the ValidValue property.")]
    public object Value
    {
      [ApiVersion("2.0")]
      get
      {
        return GetBoxedValue();
      }
    }

    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance based on the specified data type.
    /// </summary>
    /// <param name="dataType">The data type.</param>
    [ApiVersion("3.1.0")]
    public static DataValue Create(DataType dataType)
    {
      // A null data type is rejected before the type chain, so callers get an argument error
      // instead of reaching the Undefined message below.
      Robustness.ValidateArgumentNotNull("dataType", dataType);

      if (dataType == DataType.Integer)
      {
        return new DataValue<int>();
      }
      else if (dataType == DataType.LongInteger)
      {
        return new DataValue<long>();
      }
      else if (dataType == DataType.SingleReal)
      {
        return new DataValue<float>();
      }
      else if (dataType == DataType.Real)
      {
        return new DataValue<double>();
      }
      else if (dataType == DataType.Boolean)
      {
        return new DataValue<bool>();
      }
      else if (dataType == DataType.String)
      {
        return new DataValue<string>();
      }
      else if (dataType == DataType.Time)
      {
        // Time, Date and DateTime all map to DataValue<DateTime>, so the resulting value's
        // DataType comes from typeof(T) and may not equal the type passed in.
        return new DataValue<DateTime>();
      }
      else if (dataType == DataType.Date)
      {
        return new DataValue<DateTime>();
      }
      else if (dataType == DataType.DateTime)
      {
        return new DataValue<DateTime>();
      }
      else if (dataType == DataType.Currency)
      {
        // Currency is stored as decimal to keep exact base-ten amounts.
        return new DataValue<decimal>();
      }
      else if (dataType == DataType.Binary)
      {
        return new DataValue<BinaryLargeObject>();
      }
      else if (dataType == DataType.TimeSpan)
      {
        return new DataValue<TimeSpan>();
      }
      {
        // Any type not matched above, not only Undefined, ends here, although the message names
        // Undefined.
        throw ExceptionHelper.Argument("DataType.Undefined cannot be used as the type of a DataValue.");
      }
    }

    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance based on the specified data type.
    /// The initial value and error state is based on the specified parameters.
    /// </summary>
    /// <remarks>
    /// If the <paramref name="initialValue"/> runtime data type doesn't match the data type generic parameter then an Exception is thrown.
    /// </remarks>
    /// <param name="dataType">The data type.</param>
    /// <param name="initialValue">The initial value.</param>
    [ApiVersion("3.1.0")]
    public static DataValue Create(DataType dataType, object initialValue)
    {
      DataValue dataValue = DataValue.Create(dataType);

      // A null initial value leaves the new value in the null state; a non-null value of the wrong
      // runtime type fails on the cast in SetBoxedValue.
      if(initialValue != null)
      {
        dataValue.SetBoxedValue(initialValue);
      }

      return dataValue;
    }

    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance based on the specified data type.
    /// The initial value and error state is based on the specified parameters.
    /// </summary>
    /// <param name="dataType">The data type.</param>
    /// <param name="errorValue">The error value.</param>
    [ApiVersion("3.1.0")]
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static DataValue Create(DataType dataType, DataErrorValue errorValue)
    {
      DataValue dataValue = DataValue.Create(dataType);
      // A null error value leaves the value in the null state instead of raising, because the
      // DataError setter would reject null.
      if(errorValue != null)
      {
        dataValue.DataError = errorValue;
      }
      return dataValue;
    }

    /// <summary>
    /// Creates a new <see cref="DataValue{T}"/> instance default initialized in null state.
    /// </summary>
    /// <remarks>
    /// If the generic parameter T isn't present in the data type enumeration then an Exception is thrown.
    /// </remarks>
    /// <returns>The new <see cref="DataValue{T}"/> instance.</returns>
    [ApiVersion("3.1.0")]
    public static DataValue<T> Create<T>()
    {
      // FromImportType decides which T are supported; a type it maps to Undefined is rejected here
      // before Create(DataType) runs.
      DataType dataType = DataType.FromImportType(typeof(T));

      if (dataType == DataType.Undefined)
      {
        throw ExceptionHelper.Argument("The generic type does not match a known data type.");
      }
      else
      {
        // The cast goes through object because the compiler cannot relate DataValue to
        // DataValue<T> for an open T; it holds only when the type chain above builds DataValue<T>
        // for this same T.
        return (DataValue<T>)(object)DataValue.Create(dataType);
      }
    }

    /// <summary>
    /// Creates a new <see cref="DataValue{T}"/> instance initialized with the supplied initial value.
    /// </summary>
    /// <remarks>
    /// If the generic parameter T isn't present in the data type enumeration then an Exception is thrown.
    /// </remarks>
    /// <param name="initialValue">The initial value.</param>
    /// <returns>The new <see cref="DataValue{T}"/> instance with the <see cref="HasValidValue"/> set to true.</returns>
    [ApiVersion("3.1.0")]
    public static DataValue<T> Create<T>(T initialValue)
    {
      DataValue<T> dataValue = DataValue.Create<T>();
      // For a value type T this check is always true, so default values such as 0 are stored as
      // valid; only a null reference leaves the null state.
      if (initialValue != null)
      {
        dataValue.ValidValue = initialValue;
      }
      return dataValue;
    }

    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance based on the specified data type.
    /// The initial value and valid state is based on the specified parameters.
    /// </summary>
    /// <remarks>
    /// If the generic parameter T isn't present in the data type enumeration then an Exception is thrown.
    /// </remarks>
    /// <param name="initialValue">The initial value.</param>
    /// <param name="isValid">A flag to indicate if the initialValue is valid or should be considered as null.</param>
    /// <returns>The new <see cref="DataValue{T}"/> instance.</returns>
    [ApiVersion("3.1.0")]
    public static DataValue<T> Create<T>(T initialValue, bool isValid)
    {
      DataValue<T> dataValue = DataValue.Create<T>();
      // With isValid false the initial value is ignored entirely and the result stays null.
      if(isValid == true)
      {
        if(initialValue != null)
        {
          dataValue.ValidValue = initialValue;
        }
        else
        {
          // A valid flag with a null reference would break the rule that the valid state always
          // holds a value, so it is rejected.
          throw ExceptionHelper.Argument("Null cannot be used as a valid initial value.");
        }
      }
      return dataValue;
    }

    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance of type <see cref="System.Object"/> instance with the is null flag set to true.
    /// </summary>
    internal static DataValue<object> CreateNullValue()
    {
      // Index 0 and isValid false give a null-state value; this bypasses Create because object has
      // no matching DataType.
      return new DataValue<object>(null, 0, false);
    }
#pragma warning restore 612,618
  }

  /// <summary>
  /// Represents a data value.
  /// </summary>
  /// <typeparam name="T">The type of the underlying value.</typeparam>
  [ApiVersion("2.0")]
  public sealed class DataValue<T> : DataValue, IDataValueProducer
  {
    /// <summary>
    /// State rule: at most one of isValid and isError is true; both false means the null state.
    /// </summary>
    private T value;
    private bool isValid;
    private bool isError;
    private DataErrorValue errorValue;
    private int index;




    /// <summary>
    /// Initializes a new instance of the <see cref="DataValue{T}"/> class default initialized in null state.
    /// </summary>
    [ApiVersion("2.0")]
    [Obsolete("Use the DataValue.Create<T>(T) factory method.")]
    public DataValue()
    {
      this.value      = default(T);
      this.isValid    = false;
      this.isError    = false;
      this.errorValue = null;
      // -1 marks a value not retrieved for any row; SetNullValue resets to the same marker.
      this.index = -1;
    }

    /// <summary>
    /// Initializes a new <see cref="DataValue{T}"/> with a value.
    /// </summary>
    /// <param name="value">The value</param>
    [ApiVersion("2.1.0")]
    [Obsolete("Use the DataValue.Create<T>(T) factory method.")]
    public DataValue(T value) : this(value, 0, true)
    {
    }


    /// <summary>
    /// Initializes a new <see cref="DataValue{T}"/> with a row index and a known value.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="index">The row index of the value.</param>
    [ApiVersion("2.0")]
    [Obsolete("Use a factory method.")]
    public DataValue(T value, int index) : this(value, index, true)
    {
    }

    /// <summary>
    /// Initializes a new <see cref="DataValue{T}"/> with a row index and a known value, flagged with a null indicator.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="index">The row index of the value.</param>
    /// <param name="isValid">Whether the value is valid（非 (undefined or null)）.</param>
    [ApiVersion("2.0")]
    [Obsolete("Use a factory method.")]
    public DataValue(T value, int index, bool isValid)
    {
      // isError and errorValue keep their defaults of false and null, so this constructor never
      // produces an error state.
      this.index = index;
      this.isValid = isValid;
      this.value = value;
    }

    /// <summary>
    /// Copy constructor for Clone; the error value is shared by reference.
    /// </summary>
    private DataValue(DataValue<T> other)
    {
      this.value      = other.value;
      this.isValid    = other.isValid;
      this.isError    = other.isError;
      this.errorValue = other.errorValue;
      this.index      = other.index;
    }

    /// <summary>
    /// Gets the data type of this data value.
    /// </summary>
    /// <seealso cref="DataType"/>
    public override DataType DataType
    {
      [ApiVersion("3.1.0")]
      get
      {
        // Computed from T on each call, so the three DateTime-backed types all report the same
        // DataType.
        return DataType.FromImportType(typeof(T));
      }
    }

    /// <summary>
    /// Gets or sets the valid value.
    /// Setting the ValidValue stores the value. The data value hasValidValue flag is set to true and the IsError flag is cleared while the ErrorValue property is set to null.
    /// Getting the ValidValue returns a reference to the stored value and if there isn't a valid value present a null reference is returned.
    /// </summary>
    public T ValidValue
    {
      [ApiVersion("3.1.0")]
      get
      {
        return this.value;
      }
      [ApiVersion("3.1.0")]
      set
      {
        // For value types this check never fires; for reference types it keeps null out of the
        // valid state.
        if (value == null)
        {
          throw new ArgumentNullException("value");
        }

        // Setting a value also clears any error, so valid and error never hold at the same time.
        this.value = value;
        this.isValid = true;
        this.isError = false;
        this.errorValue = null;
      }
    }

    /// <summary>
    /// Gets or sets the error value (DataError) present in the data value. If the IsError flag is set then valid value is default(T) i.e. a null reference. 
    /// Setting the DataError to a new value will update the IsError flag and clear any other values in the data value.
    /// Getting the DataError returns a reference to the stored DataError value or an default DataError value instance if there isn't any error present.
    /// </summary>
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override DataErrorValue DataError
    {
      [ApiVersion("3.1.0")]
      get
      {
        return this.errorValue;
      }
      [ApiVersion("3.1.0")]
      set
      {
        // Null is rejected; use SetNullValue or the ErrorValue setter to clear an error.
        Robustness.ValidateArgumentNotNull("value", value);

        this.errorValue = value;
        this.isError = true;
        this.isValid = false;
        // The stored value is reset so an error state never exposes a stale value.
        this.value = default(T);
      }
    }

    /// <summary>
    /// Gets a value indicating whether the value of the current <see cref="DataValue{T}"/> object is <c>null</c>.
    /// </summary>
    /// <returns><c>True</c> if the value is <c>null</c> - otherwise <c>false</c>.</returns>
    public override bool IsNullValue
    {
      [ApiVersion("3.1.0")]
      get
      {
        // Null means neither valid nor error; an error value is therefore not counted as null.
        return this.isValid == false && this.isError == false;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the value of the current <see cref="DataValue"/> object has a valid value.
    /// </summary>
    /// <returns><c>True</c> if the value is an valid value - otherwise <c>false</c>.</returns>
    public override bool HasValidValue
    {
      [ApiVersion("3.1.0")]
      get
      {
        return this.isValid == true;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the value of the current <see cref="DataValue{T}"/> object has an error value.
    /// </summary>
    /// <returns><c>True</c> if the value is an error value - otherwise <c>false</c>.</returns>
    [Obsolete("The data engine only delivers invalid or not. Specific error types are obsolete.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override bool HasDataError
    {
      [ApiVersion("3.1.0")]
      get 
      {
        return this.isError;
      }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    [Obsolete("Use the ValidValue property.")]
    public T Value
    {
      [ApiVersion("2.0")]
      get
      {
        return this.value;
      }
      [ApiVersion("2.0")]
      set
      {
        // Writes the raw field only, leaving isValid and isError unchanged.
        this.value = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this value is a valid value.
    /// </summary>
    [Obsolete("Use the HasValidValue property.")]
    public override bool IsValid
    {
      [ApiVersion("2.0")]
      get
      {
        return this.isValid;
      }
      [ApiVersion("2.0")]
      set
      {
        // Flips the flag alone, without touching the value or error state.
        this.isValid = value;
      }
    }

    /// <summary>
    /// Gets a value indicating whether this value is an error value.
    /// </summary>
    [Obsolete("Use the HasDataError property.")]
    public override bool IsError
    {
      [ApiVersion("2.1.0")]
      get
      {
        return this.isError;
      }
    }

    /// <summary>
    /// Gets the error value.
    /// </summary>
    [Obsolete("Use the DataError property.")]
    public override DataErrorValue ErrorValue
    {
      [ApiVersion("2.1.0")]
      get
      {
        return this.errorValue;
      }
      [ApiVersion("2.1.0")]
      set
      {
        // Unlike DataError, this setter never clears isValid or the stored value, so an error can
        // coexist with a valid flag.
        if (value == null)
        {
          this.isError    = false;
          this.errorValue = null;
        }
        else
        {
          this.isError    = true;
          this.errorValue = value;
        }
      }
    }


    /// <summary>
    /// Gets the index of the row that this <see cref="DataValue"/> was last retrieved for.
    /// </summary>
    [Obsolete("Consider using a DataRowCursor2.")]
    public override int Index
    {
      [ApiVersion("2.0")]
      get
      {
        return this.index;
      }
    }






    /// <summary>
    /// Gets the data value associated with the current index.
    /// This index is shared between the <see cref="IDataValueProducer"/>
    /// and <see cref="IDataValueConsumer{T}"/>.
    /// </summary>
    /// <remarks>
    /// This method is used internally for the chaining implementation.
    /// </remarks>
    /// <returns>The value.</returns>
    [ApiVersion("2.0")]
    [Obsolete("The IDataValueProducer interface is an obsolete precursor to the Cursor framework.")]
    public DataValue Next()
    {
      // The value acts as its own producer, always handing back this same instance.
      return this;
    }

    /// <summary>
    /// Creates a new <see cref="DataValue"/> instance of the same run-time type.
    /// </summary>
    /// <returns>The new data value.</returns>
    [ApiVersion("2.0")]
    public override DataValue Clone()
    {
      return new DataValue<T>(this);
    }

    /// <summary>
    /// Assigns values from a source data value.
    /// Copies the current value, valid flag, error state and error value from the source object to this instance.
    /// </summary>
    /// <param name="other">The source data value.</param>
    [ApiVersion("3.1.0")]
    public override void AssignFrom(DataValue other)
    {
      // The runtime types must match exactly; a DataValue of another T is rejected too, despite
      // the message.
      DataValue<T> rhs = other as DataValue<T>;
      if(rhs == null)
      {
        throw ExceptionHelper.Argument("A non-generic DataValue cannot be assigned to a generic DataValue.");
      }
      this.value      = rhs.value;
      this.isValid    = rhs.isValid;
      this.isError    = rhs.isError;
      this.errorValue = rhs.errorValue;
      this.index      = rhs.index;
    }

    /// <summary>
    /// Sets the value reference to null and put the data value into the null state.
    /// This means that the data value value hasn't got a valid value, the error state is cleared
    /// and the error value reference is set to null as well.
    /// </summary>
    [ApiVersion("3.1.0")]
    public override void SetNullValue()
    {
      this.value = default(T);
      this.isValid = false;
      this.isError = false;
      this.errorValue = null;
      // Index is reset along with the state, unlike when ValidValue or DataError is set.
      this.index = -1;

    }

#pragma warning disable 465 // We don't care if Equals() is called even if it isn't in the API reference doc.
    /// <summary>
    /// This is a non-operational method. The Equals method for this class cannot be
    /// overridden and always behaves as a reference identity comparison.
    /// </summary>
    /// <param name="obj">The object to compare to this instance (is ignored).</param>
    /// <returns>True if referentially identical.</returns>
    [ApiVersion("2.2.0")]
    public override bool Equals(object obj)
    {
      // Kept as reference equality; two values holding equal contents are not Equals.
      return base.Equals(obj);
    }

    /// <summary>
    /// Retrieves the hash code for the internal pseudo-identity.
    /// </summary>
    /// <returns>Hash code.</returns>
    [ApiVersion("2.2.0")]
    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    /// <summary>
    /// Returns a string representation of this data value.
    /// </summary>
    /// <returns>The string representation.</returns>
    [ApiVersion("2.2.0")]
    public override string ToString()
    {
      StringBuilder buf = new StringBuilder();
      buf.Append("DataValue");
      buf.Append("<" + typeof(T).Name + ">");
      buf.Append('[');
      // Error and null states both print as null/empty.
      if(this.HasValidValue)
      {
        object val = this.ValidValue;
        buf.Append("value=" + (val != null ? val.ToString() : "null"));
      }
      else
      {
        buf.Append("null/empty");
      }
      buf.Append(']');
      return buf.ToString();
    }

#pragma warning restore 465

    /// <summary>
    /// Gets the value of this object as a boxed object.
    /// </summary>
    /// <returns>Returns the value of this object.</returns>
    [DoNotUseOutsideAssembly]
    internal override object GetBoxedValue()
    {
      return this.value;
    }

    /// <summary>
    /// Same copy as AssignFrom without the runtime type check, for callers that already hold the
    /// exact type.
    /// </summary>
    internal void AssignFromGeneric(DataValue<T> rhs)
    {
      this.value      = rhs.value;
      this.isValid    = rhs.isValid;
      this.isError    = rhs.isError;
      this.errorValue = rhs.errorValue;
      this.index      = rhs.index;
    }

    /// <summary>
    /// Sets the value of this object.
    /// </summary>
    /// <param name="value">The new value.</param>
    [Protected]
    internal override void SetBoxedValue(object value)
    {
      Robustness.ValidateArgumentNotNull("value", value);
      T typedValue;
      // A value of another runtime type throws InvalidCastException here; no conversion is
      // attempted.
      typedValue = (T)value;
      this.ValidValue = typedValue;
    }
  }
}
