using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx;

/// <summary>
/// ID of a data table column
/// </summary>
[Serializable]
internal sealed class CxxColumnId : IEquatable<CxxColumnId>
{
  /// <summary>
  /// The none
  /// </summary>
  private static readonly CxxColumnId none;

  /// <summary>
  /// The opaque value the ID is based on
  /// </summary>
  private readonly string lowlevelRepresentation;

  /// <summary>
  /// Initializes a new instance of the <see cref="CxxColumnId"/> class.
  /// </summary>
  public CxxColumnId()
    : this(Guid.NewGuid().ToString())
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="CxxColumnId"/> class.
  /// </summary>
  /// <param name="lowlevelRepresentation">The representation.</param>
  public CxxColumnId(string lowlevelRepresentation)
  {
    // The value is stored unchecked; a null value makes GetHashCode throw while Equals still
    // works.
    this.lowlevelRepresentation = lowlevelRepresentation;
  }

  /// <summary>
  /// Initializes the <see cref="CxxColumnId"/> class.
  /// </summary>
  static CxxColumnId()
  {
    // None wraps the empty Guid text, so a column built from that same string equals None.
    var guid = Guid.Empty;
    none = new CxxColumnId(guid.ToString());
  }

  /// <summary>
  /// Gets the none.
  /// </summary>
  /// <value>The none.</value>
  public static CxxColumnId None
  {
    get { return none; }
  }

  /// <summary>
  /// Gets the low level representation.
  /// </summary>
  /// <value>The low level representation.</value>
  public string LowLevelRepresentation
  {
    get { return lowlevelRepresentation; }
  }

  /// <summary>
  /// Operator ==.
  /// </summary>
  /// <param name="left">The left.</param>
  /// <param name="right">The right.</param>
  /// <returns>The result of the operator.</returns>
  public static bool operator ==(CxxColumnId left, CxxColumnId right)
  {
    // object.Equals handles null on either side and then calls the overridden Equals, so two nulls
    // compare equal.
    return object.Equals(left, right);
  }

  /// <summary>
  /// Operator !=.
  /// </summary>
  /// <param name="left">The left.</param>
  /// <param name="right">The right.</param>
  /// <returns>The result of the operator.</returns>
  public static bool operator !=(CxxColumnId left, CxxColumnId right)
  {
    return !object.Equals(left, right);
  }

  /// <summary>
  /// Determines whether the specified <see cref="CxxColumnId"/> is equal to this instance.
  /// </summary>
  /// <param name="other">The other.</param>
  /// <returns><c>true</c> if the specified <see cref="CxxColumnId"/> is equal to this instance; otherwise, <c>false</c>.</returns>
  public bool Equals(CxxColumnId other)
  {
    if (other is null)
    {
      return false;
    }

    if (ReferenceEquals(this, other))
    {
      return true;
    }

    // Ids compare by their string with ordinal comparison, so two separately built ids with the
    // same text are equal.
    return object.Equals(other.lowlevelRepresentation, lowlevelRepresentation);
  }

  /// <summary>
  /// Determines whether the specified <see cref="object">object</see> is equal to this instance.
  /// </summary>
  /// <param name="obj">The <see cref="object">object</see> to compare with the current object.</param>
  /// <returns>
  /// <c>true</c> if the specified <see cref="object">object</see> is equal to this instance; otherwise, <c>false</c>.
  /// </returns>
  public override bool Equals(object obj)
  {
    // Any object that is not a CxxColumnId, or is null, compares unequal.
    return Equals(obj as CxxColumnId);
  }

  /// <summary>
  /// Returns a hash code for this instance.
  /// </summary>
  /// <returns>
  /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
  /// </returns>
  public override int GetHashCode()
  {
    // An ordinal hash fits the ordinal string equality above, so equal ids always hash alike.
    return lowlevelRepresentation.GetHashCodeOrdinal();
  }

  /// <summary>
  /// Returns a <see cref="string">string</see> that represents this instance.
  /// </summary>
  /// <returns>
  /// A <see cref="string">string</see> that represents this instance.
  /// </returns>
  public override string ToString()
  {
    // The raw string is returned so it round-trips through the string constructor.
    return lowlevelRepresentation;
  }
}
