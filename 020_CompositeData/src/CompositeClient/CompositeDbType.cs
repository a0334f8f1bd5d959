namespace Composite.Data.CompositeClient;
/// <summary>
/// Contains a member for every data type in the database environment.
/// </summary>
public enum CompositeDbType
{
    /// <summary>
    /// Single bit value.
    /// </summary>
    BIT = -7,

    /// <summary>
    /// Unsigned 8-bit value.
    /// </summary>
    TINYINT = -6,

    /// <summary>
    /// Signed 16-bit value.
    /// </summary>
    SMALLINT = 5,

    /// <summary>
    /// Signed 32-bit value.
    /// </summary>
    INTEGER = 4,

    /// <summary>
    /// Signed 64-bit value.
    /// </summary>
    BIGINT = -5,

    /// <summary>
    /// Floating-point number.
    /// </summary>
    FLOAT = 6,

    /// <summary>
    /// Floating-point number.
    /// </summary>
    REAL = 7,

    /// <summary>
    /// Floating-point number.
    /// </summary>
    DOUBLE = 8,

    /// <summary>
    /// Exact numeric value with a fixed precision and scale.
    /// </summary>
    NUMERIC = 2,

    /// <summary>
    /// Exact numeric value with a fixed precision and scale.
    /// </summary>
    DECIMAL = 3,

    /// <summary>
    /// Fixed-length stream of non-Unicode characters.
    /// </summary>
    CHAR = 1,

    /// <summary>
    /// Variable-length stream of non-Unicode characters.
    /// </summary>
    VARCHAR = 12,

    /// <summary>
    /// A large value type used to store large character data.
    /// </summary>
    LONGVARCHAR = -1,

    /// <summary>
    /// Type representing date values.
    /// </summary>
    DATE = 91,

    /// <summary>
    /// Type representing time values.
    /// </summary>
    TIME = 92,

    /// <summary>
    /// Type representing date and time values.
    /// </summary>
    TIMESTAMP = 93,

    /// <summary>
    /// Fixed-length binary data.
    /// </summary>
    BINARY = -2,

    /// <summary>
    /// Variable-length binary data.
    /// </summary>
    VARBINARY = -3,

    /// <summary>
    /// A large value type used to store large binary
    /// data.
    /// </summary>
    LONGVARBINARY = -4,

    /// <summary>
    /// Pseudo type used in procedure calls.
    /// </summary>
    NULL = 0,

    /// <summary>
    /// Indicates that CLR user-defined type.
    /// </summary>
    OTHER = 1111,

    /// <summary>
    /// A large value type used to store large Binary
    /// data.
    /// </summary>
    BLOB = 2004,

    /// <summary>
    /// A large value type used to store large Character
    /// data.
    /// </summary>
    CLOB = 2005,

    /// <summary>
    /// Encapsulates a native XML value.
    /// </summary>
    SQLXML = 2009,

    /// <summary>
    /// Pseudo type representing the Boolean type.
    /// </summary>
    BOOLEAN = 16
}
