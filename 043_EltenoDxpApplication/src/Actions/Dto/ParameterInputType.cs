namespace Elteno.Dxp.Application.Actions.Dto
{
   /// <summary>
   /// The kind of input control a prompted parameter gets. The names match those of
   /// <see cref="PrimitiveParameterType"/>, which is parsed into this type by name.
   /// </summary>
   internal enum ParameterInputType
   {
      /// <summary>A text input.</summary>
      String,
      /// <summary>A real number input.</summary>
      Number,
      /// <summary>A whole number input.</summary>
      Integer,
      /// <summary>A true/false input.</summary>
      Boolean
   }
}
