/*
 * Runs an MDX query registered under a numeric key and streams its result. Run executes the query
 * natively but writes nothing itself; it returns a response wrapping a callback that writes the
 * result later, so both native handles must stay alive until that callback runs. WriteQueryResult
 * writes members, axes and cells, and its finally block disposes the result and query handles and
 * removes the query key from the shared map. DisposeHandles is the shared cleanup for that path
 * and for exceptions in Run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    internal sealed class ExecuteMdxQueryHandler : CommandHandler
    {
        private readonly ExecuteMdxQueryRequest request;
        private readonly HandleMappings<MdxQueryHandle> queryHandlesMap;

        internal ExecuteMdxQueryHandler(ExecuteMdxQueryRequest request, HandleMappings<MdxQueryHandle> queryHandlesMap)
        {
            this.request = request;
            this.queryHandlesMap = queryHandlesMap;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Error(System.String,System.Exception)", Justification = "Logging message do require localization")]
        internal override Response Run()
        {
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("Execute MDX query handler " + request.QueryHandle);
            }

            // Declared outside the try so the catch block can release whichever handles were
            // obtained before an exception.
            MdxQueryHandle? queryHandle = null;
            MdxQueryResultHandle? resultHandle = null;
            try
            {
                if (queryHandlesMap.TryGetValue(request.QueryHandle, out queryHandle))
                {
                    resultHandle = NativeMethods.Instance.ExecuteEssbaseMdxQuery(queryHandle, out var errorCode);
                    // A null result carries the native error code. On this path neither handle is
                    // disposed, and the query stays registered.
                    if (resultHandle == null)
                    {
                        return new ErrorResponse(errorCode);
                    }

                    // Copied into non-nullable locals so the local function captures values the
                    // compiler knows are set. Ownership of both handles passes to that callback.
                    MdxQueryHandle capturedQueryHandle = queryHandle;
                    MdxQueryResultHandle capturedResultHandle = resultHandle;

                    void DoWrite(BinaryWriter binaryWriter) => WriteQueryResult(capturedResultHandle, capturedQueryHandle, binaryWriter);
                    
                    // The response only holds DoWrite; writing and cleanup happen when it invokes
                    // the callback.
                    return new ExecuteMdxQueryResponse(DoWrite);
                }
                else
                {
                    return new ErrorResponse((long)ErrorCode.APIHandleNotFound);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error executing MDX query " + request.QueryHandle, exception);
                // Releases the result if one was created, and unregisters and disposes the query
                // if the lookup had succeeded.
                DisposeHandles(queryHandle, resultHandle);
                return new ErrorResponse(exception);
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Elteno.Dxp.Data.Adapters.Essbase.Client.Log.Logger.Error(System.String,System.Exception)", Justification = "Logging message do require localization")]
        private void WriteQueryResult(MdxQueryResultHandle queryResultHandle, MdxQueryHandle queryHandle, BinaryWriter writer)
        {
            try
            {
                Cxx.MdxQueryResult result = queryResultHandle.QueryResult;
                writer.Write(result.MembersCount);
                foreach (var member in MdxQueryResultHandle.GetMembers(result))
                {
                    writer.Write(member.Key);
                    Cxx.MdxMember value = member.Value;
                    writer.Write(value.Name ?? string.Empty);
                    writer.Write(value.QualifiedName ?? string.Empty);
                    writer.Write(value.AliasName ?? string.Empty);
                    writer.Write(value.AttrValueImage ?? string.Empty);
                    writer.Write(value.GenerationName ?? string.Empty);
                    writer.Write(value.GenerationNumber);
                    writer.Write(value.DataType);
                    writer.Write(value.SharedMember);
                    writer.Write(value.ShareOption);
                    writer.Write(value.ConsolidationType);
                    writer.Write(value.SolveOrder);
                    writer.Write((long)value.Parent);
                    writer.Write(value.PropertiesCount);
                    foreach (var prop in MdxQueryResultHandle.GetProperties(value))
                    {
                        writer.Write(prop.Name ?? string.Empty);
                        writer.Write(prop.Type);
                        writer.Write(prop.DoubleValue);
                        writer.Write(prop.StringValue ?? string.Empty);
                    }
                }
                writer.Write(result.AxesCount);
                foreach (var axis in MdxQueryResultHandle.GetAxes(result))
                {
                    writer.Write(axis.DimensionsCount);
                    foreach (var dimension in MdxQueryResultHandle.GetDimensions(axis))
                    {
                        writer.Write(dimension.Name ?? string.Empty);
                        writer.Write(dimension.UniqueName ?? string.Empty);
                        writer.Write(dimension.IsAccount);
                    }
                    writer.Write(axis.TuplesCount);
                    foreach (var tuple in MdxQueryResultHandle.GetTuples(axis))
                    {
                        // The dimension count is repeated before every tuple, so each tuple
                        // carries its own length. For example, an axis of 2 dimensions and 3
                        // tuples writes 2, two dimension records and 3, then writes three times
                        // the value 2 followed by two 64-bit member values.
                        writer.Write(axis.DimensionsCount);
                        foreach (var member in MdxQueryResultHandle.GetMembers(tuple, axis.DimensionsCount))
                        {
                            writer.Write(member.ToInt64());
                        }
                    }
                }
                writer.Write(result.CellsCount);
                foreach (var cell in MdxQueryResultHandle.GetCellSet(result))
                {
                    writer.Write(cell.IsMissing);
                    writer.Write(cell.NoAccess);
                    writer.Write(cell.DoubleValue);
                }
            }
            finally
            {
                // Runs even when writing fails, so once the callback has run the native result and
                // query are released.
                DisposeHandles(queryHandle, queryResultHandle);
            }
        }

        private void DisposeHandles(MdxQueryHandle? queryHandle, MdxQueryResultHandle? queryResultHandle)
        {
            queryResultHandle?.Dispose();
            if (queryHandle != null)
            {
                queryHandlesMap.Remove(request.QueryHandle);
                queryHandle.Dispose();
            }
        }
    }
}
