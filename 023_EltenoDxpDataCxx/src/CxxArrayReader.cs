using System;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx;

/// <summary>
/// Managed interface for the Array Reader
/// </summary>
internal sealed class CxxArrayReader
{
  /// <summary>
  /// The _handle
  /// </summary>
  private readonly ArrayReaderHandle handle;

  /// <summary>
  /// The _decimal struct array
  /// </summary>
  private DecimalStruct[] decimalStructArray;

  /// <summary>
  /// The _string length array
  /// </summary>
  private uint[] stringLengthArray;

  /// <summary>
  /// Initializes a new instance of the <see cref="CxxArrayReader"/> class.
  /// </summary>
  /// <param name="handle">The handle.</param>
  internal CxxArrayReader(ArrayReaderHandle handle)
  {
    this.handle = handle;
  }

  /// <summary>
  /// The string method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<string> StringMethodGetter =
    reader => reader.ReadString;

  /// <summary>
  /// The int method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<int> IntMethodGetter =
    reader => reader.ReadInt;

  /// <summary>
  /// The float method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<float> FloatMethodGetter =
    reader => reader.ReadFloat;

  /// <summary>
  /// The long method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<long> LongMethodGetter =
    reader => reader.ReadLong;

  /// <summary>
  /// The double method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<double> DoubleMethodGetter =
    reader => reader.ReadDouble;

  /// <summary>
  /// The decimal method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<decimal> DecimalMethodGetter =
    reader => reader.ReadDecimal;

  /// <summary>
  /// The date method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<DateTime> DateMethodGetter =
    reader => reader.ReadDate;

  /// <summary>
  /// The date time method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<DateTime> DateTimeMethodGetter =
    reader => reader.ReadDateTime;

  /// <summary>
  /// The time method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<DateTime> TimeMethodGetter =
    reader => reader.ReadTime;

  /// <summary>
  /// The time span method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<TimeSpan> TimeSpanMethodGetter =
    reader => reader.ReadTimeSpan;

  /// <summary>
  /// The bool method getter
  /// </summary>
  internal static readonly ArrayReaderMethodGetter<bool> BoolMethodGetter =
    reader => reader.ReadBool;

  /// <summary>
  /// Gets the available rows.
  /// </summary>
  /// <value>The available rows.</value>
  public ulong Available
  {
    // Each access queries the native reader, so the value can change between reads.
    get { return NativeMethods.Instance.ArrayReaderAvailable(handle); }
  }

  /// <summary>
  /// Reads the int.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadInt(int[] data)
  {
    NativeMethods.Instance.ArrayReaderReadInt(handle, data);
  }

  /// <summary>
  /// Reads the bool.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadBool(bool[] data)
  {
    NativeMethods.Instance.ArrayReaderReadBool(handle, data);
  }

  /// <summary>
  /// Reads the double.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadDouble(double[] data)
  {
    NativeMethods.Instance.ArrayReaderReadDouble(handle, data);
  }

  /// <summary>
  /// Reads the float.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadFloat(float[] data)
  {
    NativeMethods.Instance.ArrayReaderReadFloat(handle, data);
  }

  /// <summary>
  /// Reads the long.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadLong(long[] data)
  {
    NativeMethods.Instance.ArrayReaderReadLong(handle, data);
  }

  /// <summary>
  /// Reads the decimal.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadDecimal(decimal[] data)
  {
    var count = (ulong)data.Length;
    // The scratch buffer is reused across calls and only grows, so it may be longer than data;
    // only the first data.Length entries are copied back.
    if (decimalStructArray == null || (ulong)decimalStructArray.Length < count)
    {
      decimalStructArray = new DecimalStruct[count];
    }

    // The native side fills the reusable struct buffer rather than data itself, so each value is
    // converted to decimal afterwards.
    NativeMethods.Instance.ArrayReaderReadDecimal(handle, decimalStructArray);

    // The loop is bounded by data.Length, not the buffer length, so leftover entries from an
    // earlier larger read are ignored.
    for (ulong i = 0; i < count; i++)
    {
      data[i] = decimalStructArray[i].Value;
    }
  }

  /// <summary>
  /// Reads the string.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadString(string[] data)
  {
    var count = (ulong)data.Length;
    // The length buffer is kept between calls and only grows; a smaller later read reuses the
    // larger array.
    if (stringLengthArray == null || (ulong)stringLengthArray.Length < count)
    {
      stringLengthArray = new uint[count];
    }

    // The native call receives the length buffer alongside data, so both must cover at least
    // data.Length entries, which the growth check above guarantees.
    NativeMethods.Instance.ArrayReaderReadString(handle, stringLengthArray, data);
  }

  /// <summary>
  /// Reads the binary.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadBinary(byte[][] data)
  {
    NativeMethods.Instance.ArrayReaderReadBinaryData(handle, data);
  }

  /// <summary>
  /// Reads the time span.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadTimeSpan(TimeSpan[] data)
  {
    // Unlike the decimal and string paths, a fresh ticks buffer is allocated on every call.
    var len = (uint)data.Length;
    var ticks = new long[len];

    NativeMethods.Instance.ArrayReaderReadTimeSpan(handle, ticks);

    for (uint i = 0; i < len; i++)
    {
      // Each native value is taken as a TimeSpan tick count, so 10,000,000 becomes one second.
      data[i] = new TimeSpan(ticks[i]);
    }
  }

  /// <summary>
  /// Reads the time.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadTime(DateTime[] data)
  {
    var len = (uint)data.Length;
    var ticks = new long[len];

    NativeMethods.Instance.ArrayReaderReadTime(handle, ticks);

    for (uint i = 0; i < len; i++)
    {
      // Each native value is taken as DateTime ticks; the resulting DateTimeKind is Unspecified.
      data[i] = new DateTime(ticks[i]);
    }
  }

  /// <summary>
  /// Reads the date.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadDate(DateTime[] data)
  {
    var len = (uint)data.Length;
    var ticks = new long[len];
    NativeMethods.Instance.ArrayReaderReadDate(handle, ticks);

    for (uint i = 0; i < len; i++)
    {
      // Each value is read as DateTime ticks, the same as for time and date-time reads.
      data[i] = new DateTime(ticks[i]);
    }
  }

  /// <summary>
  /// Reads the date time.
  /// </summary>
  /// <param name="data">The data.</param>
  public void ReadDateTime(DateTime[] data)
  {
    var len = (uint)data.Length;
    var ticks = new long[len];

    NativeMethods.Instance.ArrayReaderReadDateTime(handle, ticks);

    for (uint i = 0; i < len; i++)
    {
      // Each value is read as DateTime ticks with Unspecified kind.
      data[i] = new DateTime(ticks[i]);
    }
  }
}
