/*
 * Reads column values of a query result from a native reader handle into caller-supplied arrays.
 * Each call reads a batch of count rows, with a valid flag per row. Simple types go straight to
 * native calls. Decimals go through a reusable struct buffer, and date, time and time-span values
 * arrive as tick counts converted here. Strings and binary values are read by offset, with a
 * per-call cache so rows sharing an offset are fetched once. The static getter fields map each
 * element type to its read method, and scratch buffers are fields reused across calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
  internal sealed class CxxReader
  {
    /// <summary>
    /// Offset value the native side returns for a missing value; rows with it are flagged invalid
    /// and get null.
    /// </summary>
    private const ulong InvalidBlob = 0xFFFF_FFFF_FFFF_FFFE;

    private readonly ReaderHandle handle;
    /// <summary>
    /// Scratch buffers grown on demand and reused by later calls; they never shrink.
    /// </summary>
    private DecimalStruct[] decimalStructArray;
    private uint[] stringLengthArray;
    private ulong[] offsetArray;

    internal CxxReader(ReaderHandle handle)
    {
      this.handle = handle;
    }

    public ulong Available => NativeMethods.Instance.ReaderAvailable(handle);

    public bool IsEndOfStream => NativeMethods.Instance.ReaderIsEndOfStream(handle);

    public ulong CursorCount => NativeMethods.Instance.ReaderCursorCount(handle);

    public static bool IsValidOffset(ulong offset) => offset != InvalidBlob;

    public void EnableSeek()
    {
      NativeMethods.Instance.ReaderEnableSeek(handle);
    }

    public ulong Seek(ulong index)
    {
      return NativeMethods.Instance.ReaderSeek(handle, index);
    }

    public void Advance(ulong count)
    {
      NativeMethods.Instance.ReaderAdvance(handle, count);
    }

    public CxxDataType GetDataType(ulong index)
    {
      return NativeMethods.Instance.ReaderGetDataType(handle, index);
    }

    public void ReadInt(ulong index, int[] data, bool[] validFlags, ulong count)
    {
      NativeMethods.Instance.ReaderReadInt(handle, index, data, validFlags, count);
    }

    public void ReadBool(ulong index, bool[] data, bool[] validFlags, ulong count)
    {
      NativeMethods.Instance.ReaderReadBool(handle, index, data, validFlags, count);
    }

    public void ReadDouble(ulong index, double[] data, bool[] validFlags, ulong count)
    {
      NativeMethods.Instance.ReaderReadDouble(handle, index, data, validFlags, count);
    }

    public void ReadFloat(ulong index, float[] data, bool[] validFlags, ulong count)
    {
      NativeMethods.Instance.ReaderReadFloat(handle, index, data, validFlags, count);
    }

    public void ReadLong(ulong index, long[] data, bool[] validFlags, ulong count)
    {
      NativeMethods.Instance.ReaderReadLong(handle, index, data, validFlags, count);
    }

    public void ReadDecimal(ulong index, decimal[] data, bool[] validFlags, ulong count)
    {
      // The buffer is reallocated only when it is smaller than count. For example, calls with 500
      // and then 200 rows both use the 500-element array.
      if (decimalStructArray == null || (ulong)decimalStructArray.Length < count)
      {
        decimalStructArray = new DecimalStruct[count];
      }
      NativeMethods.Instance.ReaderReadDecimal(handle, index, decimalStructArray, validFlags, count);
      // Copies all count entries, invalid rows included, so data must hold at least count
      // elements.
      for (uint i = 0; i < count; i++)
      {
        data[i] = decimalStructArray[i].Value;
      }
    }

    /// <summary>
    /// Each getter returns the matching read method as a delegate, letting generic code pick the
    /// reader for an element type.
    /// </summary>
    internal static readonly ReaderMethodGetter<string> StringMethodGetter = reader => reader.ReadString;
    internal static readonly ReaderMethodGetter<int> IntMethodGetter = reader => reader.ReadInt;
    internal static readonly ReaderMethodGetter<float> FloatMethodGetter = reader => reader.ReadFloat;
    internal static readonly ReaderMethodGetter<long> LongMethodGetter = reader => reader.ReadLong;
    internal static readonly ReaderMethodGetter<double> DoubleMethodGetter = reader => reader.ReadDouble;
    internal static readonly ReaderMethodGetter<decimal> DecimalMethodGetter = reader => reader.ReadDecimal;
    internal static readonly ReaderMethodGetter<DateTime> DateMethodGetter = reader => reader.ReadDate;
    internal static readonly ReaderMethodGetter<DateTime> DateTimeMethodGetter = reader => reader.ReadDateTime;
    internal static readonly ReaderMethodGetter<DateTime> TimeMethodGetter = reader => reader.ReadTime;
    internal static readonly ReaderMethodGetter<TimeSpan> TimeSpanMethodGetter = reader => reader.ReadTimeSpan;
    internal static readonly ReaderMethodGetter<bool> BoolMethodGetter = reader => reader.ReadBool;

    public void ReadString(ulong index, string[] data, bool[] validFlags, ulong count)
    {
      // offsetArray is allocated together with stringLengthArray, so checking one covers both.
      if (stringLengthArray == null || (uint)stringLengthArray.Length < count)
      {
        stringLengthArray = new uint[count];
        offsetArray = new ulong[count];
      }

      // i counts rows already filled by the cached offset path. Batches of 100 rows or fewer skip
      // that path and are read entirely by the native call below.
      uint i = 0;
      if (count > 100)
      {
        int orderCounter = 0;
        Dictionary<ulong, string> stringDict = new Dictionary<ulong, string>();
        NativeMethods.Instance.ReaderReadStringOffsets(handle, index, offsetArray, count);
        for (uint j = 0; j < count; j++)
        {
          i++;
          if (IsValidOffset(offsetArray[j]))
          {
            validFlags[j] = true;
            // A repeated offset reuses the string already read, so equal values share one string
            // instance.
            if (stringDict.TryGetValue(offsetArray[j], out data[j]))
            {
              orderCounter++;
            }
            else
            {
              orderCounter--;
              data[j] = NativeMethods.Instance.ReaderReadStringFromOffset(handle, index, offsetArray[j]);
              stringDict.Add(offsetArray[j], data[j]);
            }
          }
          else
          {
            validFlags[j] = false;
            data[j] = null;
          }

          // orderCounter rises on each cache hit and falls on each miss. Once misses outnumber
          // hits by more than 750, for example after 751 distinct offsets in a row, the cache is
          // cleared to bound its size.
          if (orderCounter < -750)
          {
            stringDict.Clear();
            orderCounter = 0;
          }
        }
      }

      // Runs only when the offset path was skipped, since that loop fills every row. The native
      // call then reads rows i through count - 1, which here means all of them.
      if (i < count)
      {
        NativeMethods.Instance.ReaderReadStringFrom(handle, index, stringLengthArray, validFlags, data, i, count - i);
      }
    }

    /// <summary>
    /// Uses the same cached offset scheme as ReadString, but for every batch size. factory builds
    /// one object per distinct offset from a stream over its bytes, and repeated offsets share that
    /// object.
    /// </summary>
    public void ReadBinary<T>(ulong index, T[] data, bool[] validFlags, ulong count, Func<Stream, T> factory)
      where T : class
    {
      if (stringLengthArray == null || (ulong)stringLengthArray.Length < count)
      {
        stringLengthArray = new uint[count];
        offsetArray = new ulong[count];
      }

      int orderCounter = 0;
      var dict = new Dictionary<ulong, T>();
      NativeMethods.Instance.ReaderReadBlobOffsets(handle, index, offsetArray, count);
      for (uint i = 0; i < count; i++)
      {
        if (IsValidOffset(offsetArray[i]))
        {
          validFlags[i] = true;
          if (dict.TryGetValue(offsetArray[i], out data[i]))
          {
            orderCounter++;
          }
          else
          {
            orderCounter--;
            data[i] = NativeMethods.Instance.ReaderCreateFromBlobOffset(handle, index, offsetArray[i], factory);
            dict.Add(offsetArray[i], data[i]);
          }
        }
        else
        {
          validFlags[i] = false;
          data[i] = null;
        }

        if (orderCounter < -750)
        {
          dict.Clear();
          orderCounter = 0;
        }
      }
    }

    /// <summary>
    /// Returns raw offsets, including the invalid marker, for callers that build objects themselves
    /// through CreateFromBinaryOffset.
    /// </summary>
    public ulong[] ReadBinaryOffsets(ulong index, ulong count)
    {
      ulong[] offsets = new ulong[count];
      NativeMethods.Instance.ReaderReadBlobOffsets(handle, index, offsets, count);
      return offsets;
    }

    public T CreateFromBinaryOffset<T>(ulong index, ulong offset, Func<Stream, T> factory)
    {
      return NativeMethods.Instance.ReaderCreateFromBlobOffset(handle, index, offset, factory);
    }

    public void ReadTimeSpan(ulong index, TimeSpan[] data, bool[] validFlags, ulong count)
    {
      long[] longData = new long[count];
      NativeMethods.Instance.ReaderReadTimeSpan(handle, index, longData, validFlags, count);
      for (uint i = 0; i < count; i++)
      {
        // Native values are tick counts taken directly as TimeSpan ticks.
        if (longData[i] >= TimeSpan.MinValue.Ticks && longData[i] <= TimeSpan.MaxValue.Ticks)
        {
          data[i] = new TimeSpan(longData[i]);
        }
      }
    }

    public void ReadTime(ulong index, DateTime[] data, bool[] validFlags, ulong count)
    {
      long[] longData = new long[count];
      NativeMethods.Instance.ReaderReadTime(handle, index, longData, validFlags, count);
      for (uint i = 0; i < count; i++)
      {
        // A tick value below 0 or above DateTime.MaxValue.Ticks leaves the caller's element
        // unchanged instead of throwing.
        if (longData[i] >= DateTime.MinValue.Ticks && longData[i] <= DateTime.MaxValue.Ticks)
        {
          data[i] = new DateTime(longData[i]);
        }
      }
    }

    public void ReadDate(ulong index, DateTime[] data, bool[] validFlags, ulong count)
    {
      long[] longData = new long[count];
      NativeMethods.Instance.ReaderReadDate(handle, index, longData, validFlags, count);
      for (uint i = 0; i < count; i++)
      {
        if (longData[i] >= DateTime.MinValue.Ticks && longData[i] <= DateTime.MaxValue.Ticks)
        {
          data[i] = new DateTime(longData[i]);
        }
      }
    }

    public void ReadDateTime(ulong index, DateTime[] data, bool[] validFlags, ulong count)
    {
      long[] longData = new long[count];
      NativeMethods.Instance.ReaderReadDateTime(handle, index, longData, validFlags, count);
      for (uint i = 0; i < count; i++)
      {
        if (longData[i] >= DateTime.MinValue.Ticks && longData[i] <= DateTime.MaxValue.Ticks)
        {
          data[i] = new DateTime(longData[i]);
        }
      }
    }

    public override string ToString()
    {
      var builder = new StringBuilder();
      builder.Append("Reader [available = ");
      builder.Append(Available);
      builder.Append(", cursor count = ");
      builder.Append(CursorCount).Append(Environment.NewLine);

      // CursorCount is queried from the native side on every loop pass; each cursor is listed with
      // its data type.
      for (uint i = 0; i < CursorCount; i++)
      {
        builder.Append("\t[cursor = ").Append(i).Append(", type = ").Append(GetDataType(i)).Append(']').Append(Environment.NewLine);
      }

      builder.Append(']');
      return builder.ToString();
    }
  }
}
