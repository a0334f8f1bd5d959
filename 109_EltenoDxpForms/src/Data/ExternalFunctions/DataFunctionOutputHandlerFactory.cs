/*
 * Builds the list of output handlers that a data function result can be sent to, chosen by the
 * kind of parameter being returned and by whether the target is a new document.
 * GetAllowedOutputHandlers gets a fixed sequence of output types from GetAllowedOutputHandlerTypes
 * and passes each one to Create, which pairs the type with a localized display text from
 * GetDisplayText. The factory keeps no state, so every call builds new handler objects. The order
 * of the returned list follows the order of the yield statements.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;
using Forms = Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
  [DoNotUseOutsideAssembly]
  internal static class DataFunctionOutputHandlerFactory
  {
    #region Private data members

    /// <summary>
    /// The column and table sequences list the same four types. None comes last in every sequence,
    /// so it is always the final entry of the returned list.
    /// </summary>
    private static IEnumerable<DataFunctionOutputType> ColumnOutputHandlers
    {
      get
      {
        yield return DataFunctionOutputType.Table;
        yield return DataFunctionOutputType.Columns;
        yield return DataFunctionOutputType.Rows;
        yield return DataFunctionOutputType.None;
      }
    }

    private static IEnumerable<DataFunctionOutputType> TableOutputHandlers
    {
      get
      {
        yield return DataFunctionOutputType.Table;
        yield return DataFunctionOutputType.Columns;
        yield return DataFunctionOutputType.Rows;
        yield return DataFunctionOutputType.None;
      }
    }

    /// <summary>
    /// Only the value sequence offers the three property targets, which sit between Rows and None.
    /// </summary>
    private static IEnumerable<DataFunctionOutputType> ValueOutputHandlers
    {
      get
      {
        yield return DataFunctionOutputType.Table;
        yield return DataFunctionOutputType.Columns;
        yield return DataFunctionOutputType.Rows;
        yield return DataFunctionOutputType.DocumentProperty;
        yield return DataFunctionOutputType.DataTableProperty;
        yield return DataFunctionOutputType.ColumnProperty;
        yield return DataFunctionOutputType.None;
      }
    }

    /// <summary>
    /// When the target is a new document, only Table and None are offered, whatever the parameter
    /// type.
    /// </summary>
    private static IEnumerable<DataFunctionOutputType> ColumnOutputHandlersNoDocument
    {
      get
      {
        yield return DataFunctionOutputType.Table;
        yield return DataFunctionOutputType.None;
      }
    }

    private static IEnumerable<DataFunctionOutputType> TableOutputHandlersNoDocument
    {
      get
      {
        yield return DataFunctionOutputType.Table;
        yield return DataFunctionOutputType.None;
      }
    }

    private static IEnumerable<DataFunctionOutputType> ValueOutputHandlersNoDocument
    {
      get
      {
        yield return DataFunctionOutputType.Table;
        yield return DataFunctionOutputType.None;
      }
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Example: Value with isNewDocument false gives seven handlers, with Table first and None
    /// last. Column with isNewDocument true gives two. An unknown parameter type throws
    /// ArgumentOutOfRangeException before any handler is built.
    /// </summary>
    public static List<DataFunctionOutputHandler> GetAllowedOutputHandlers(ParameterType argumentType, bool isNewDocument)
    {
      var outputHandlers = new List<DataFunctionOutputHandler>();

      foreach (var type in GetAllowedOutputHandlerTypes(argumentType, isNewDocument))
      {
        var handler = Create(type);
        outputHandlers.Add(handler);
      }

      return outputHandlers;
    }

    #endregion

    #region Private methods

    private static IEnumerable<DataFunctionOutputType> GetAllowedOutputHandlerTypes(ParameterType parameterType, bool isNewDocument)
    {
      switch (parameterType)
      {
        case ParameterType.Value:
          // Each case checks the new-document flag on its own, choosing between its own pair of
          // sequences.
          if(isNewDocument)
          {
            return ValueOutputHandlersNoDocument;
          }
          return ValueOutputHandlers;
        case ParameterType.Column:
          if (isNewDocument)
          {
            return ColumnOutputHandlersNoDocument;
          }
          return ColumnOutputHandlers;
        case ParameterType.Table:
          if (isNewDocument)
          {
            return TableOutputHandlersNoDocument;
          }
          return TableOutputHandlers;
        default:
          // This method returns a sequence but is not an iterator itself, so the exception is
          // raised at call time rather than during enumeration.
          throw new ArgumentOutOfRangeException("parameterType");
      }
    }

    private static string GetDisplayText(DataFunctionOutputType outputHandlerType)
    {
      switch (outputHandlerType)
      {
        case DataFunctionOutputType.ColumnProperty:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_HandlerColumnProperty;
        case DataFunctionOutputType.DataTableProperty:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_HandlerDataTableProperty;
        case DataFunctionOutputType.DocumentProperty:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_HandlerDocumentProperty;
        case DataFunctionOutputType.Table:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_OutputHandlerDataTable;
        case DataFunctionOutputType.Columns:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_HandlerColumns;
        case DataFunctionOutputType.Rows:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_OutputHandlerRows;
        case DataFunctionOutputType.None:
          return Forms.Properties.Resources.ExecuteFunctionParametersDialog_NoneOutputHandler;
        default:
          // An output type with no mapped text gets an empty display name instead of an error.
          return string.Empty;
      }
    }

    /// <summary>
    /// The handler's key is the output type, and CanHandleType matches on it. The display name only
    /// labels the handler.
    /// </summary>
    private static DataFunctionOutputHandler Create(DataFunctionOutputType outputHandlerType)
    {
      var displayName = GetDisplayText(outputHandlerType);
      return new DataFunctionOutputHandler(outputHandlerType, displayName);
    }

    #endregion
  }
}
