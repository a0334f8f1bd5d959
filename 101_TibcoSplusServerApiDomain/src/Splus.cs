/*
 * Root of an S-PLUS XML document, holding display options, a header and a list of top-level
 * values. The XmlElement attributes on Value name the subclasses the serializer accepts. Every
 * As... accessor and GetFirstValue reads the first value through the indexer and casts it to the
 * requested type. They throw when the list is empty or when the first value has a different type.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
  [XmlRoot("S-PLUS")]
  public class Splus
  {
    private List<SplusObject> value = new List<SplusObject>();

    public Splus()
    {
    }

    public Splus(DisplayOptions aDisplayOptions, Header aHeader, params SplusObject[] aValue)
    {
      DisplayOptions = aDisplayOptions;
      Header = aHeader;
      // Copies the params array into a new list.
      Value = new List<SplusObject>(aValue);
    }

    public Splus(params SplusObject[] aValue) : this(null, null, aValue)
    {
    }

    public Splus(DisplayOptions aDisplayOptions, Header aHeader, List<SplusObject> aValue)
    {
      DisplayOptions = aDisplayOptions;
      Header = aHeader;
      // Keeps the list passed in rather than a copy, so later changes the caller makes to it show
      // up here.
      Value = aValue;
    }



    public DisplayOptions DisplayOptions
    {
      get;
      set;
    }

    public Header Header
    {
      get;
      set;
    }
    [XmlElement(Type = typeof(Generic)), XmlElement(Type = typeof(MultiDimensionalArray)),
     XmlElement(Type = typeof(Null)), XmlElement(Type = typeof(Vector)),
     XmlElement(Type = typeof(ExpressionObject)), XmlElement(Type = typeof(Matrix)),
     XmlElement(Type = typeof(DataFrame)), XmlElement(Type = typeof(CallObject)),
     XmlElement(Type = typeof(Function)), XmlElement(Type = typeof(List))]
    public List<SplusObject> Value
    {
      get
      {
        return value;
      }
      set
      {
        this.value = value;
      }
    }

    /// <summary>
    /// The setter discards assignments, so changes have to go through Value.
    /// </summary>
    public SplusObject this[int index]
    {
      get
      {
        return Value[index];
      }
      set
      {
      }
    }

    /// <summary>
    /// Returns the text of the first item of the first value, which must be a Vector with at least
    /// one item.
    /// </summary>
    [XmlIgnore]
    public string AsString
    {
      get
      {
        // ReSharper disable once PossibleNullReferenceException
        return ((Vector) this[0]).Items[0].Content;
      }
    }

    /// <summary>
    /// The cast succeeds only if the Vector's ItemsAsArray returns an array whose runtime type is
    /// string[]; otherwise it throws InvalidCastException.
    /// </summary>
    [XmlIgnore]
    public string[] AsStringArray
    {
      get
      {
        // ReSharper disable once PossibleNullReferenceException
        return (string[]) ((Vector) this[0]).ItemsAsArray;
      }
    }

    /// <summary>
    /// Like AsStringArray, but the array's runtime type must be int[].
    /// </summary>
    [XmlIgnore]
    public int[] AsIntArray
    {
      get
      {
        // ReSharper disable once PossibleNullReferenceException
        return (int[]) ((Vector) this[0]).ItemsAsArray;
      }
    }


    /// <summary>
    /// Like AsStringArray, but the array's runtime type must be bool[].
    /// </summary>
    [XmlIgnore]
    public bool[] AsBooleanArray
    {
      get
      {
        // ReSharper disable once PossibleNullReferenceException
        return (bool[]) ((Vector) this[0]).ItemsAsArray;
      }
    }


    /// <summary>
    /// Like AsStringArray, but the array's runtime type must be double[].
    /// </summary>
    [XmlIgnore]
    public double[] AsDoubleArray
    {
      get
      {
        // ReSharper disable once PossibleNullReferenceException
        return (double[]) ((Vector) this[0]).ItemsAsArray;
      }
    }

    [XmlIgnore]
    public Vector AsVector
    {
      get
      {
        return GetFirstValue<Vector>();
      }
    }

    [XmlIgnore]
    public Matrix AsMatrix
    {
      get
      {
        return GetFirstValue<Matrix>();
      }
    }

    [XmlIgnore]
    public DataFrame AsDataFrame
    {
      get
      {
        return GetFirstValue<DataFrame>();
      }
    }

    [XmlIgnore]
    public MultiDimensionalArray AsMultiDimensionalArray
    {
      get
      {
        return GetFirstValue<MultiDimensionalArray>();
      }
    }

    /// <summary>
    /// Uses a direct cast rather than as, so a first value of another type throws
    /// InvalidCastException instead of returning null.
    /// </summary>
    public T GetFirstValue<T>() where T:SplusObject
    {
      return (T) this[0];
    }
  }
}
