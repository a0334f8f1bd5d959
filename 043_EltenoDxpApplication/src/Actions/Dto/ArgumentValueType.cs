namespace Elteno.Dxp.Application.Actions.Dto
{
   /// <summary>
   /// Tells the receiver of an <see cref="Argument"/> how to read its value.
   /// </summary>
   internal enum ArgumentValueType
   {
      /// <summary>The value is a single formatted value.</summary>
      SimpleValue,
      /// <summary>The argument has no value.</summary>
      EmptyValue,
      /// <summary>The value is the name of a data view holding a table.</summary>
      TabularValue,
      /// <summary>The value is an error message for the user.</summary>
      Error
   }
}
