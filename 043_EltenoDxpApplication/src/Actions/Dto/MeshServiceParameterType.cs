namespace Elteno.Dxp.Application.Actions.Dto
{
   /// <summary>
   /// The type of a mesh service parameter. Lowercased, the names are the type names of the
   /// service description ("string", "number", "integer", "boolean", "array").
   /// </summary>
   internal enum MeshServiceParameterType
   {
      /// <summary>A text value.</summary>
      String,
      /// <summary>A real number.</summary>
      Number,
      /// <summary>A whole number.</summary>
      Integer,
      /// <summary>A true/false value.</summary>
      Boolean,
      /// <summary>A list of values described by the parameter's items.</summary>
      Array
   }
}
