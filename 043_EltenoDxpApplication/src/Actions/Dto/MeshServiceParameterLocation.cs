namespace Elteno.Dxp.Application.Actions.Dto
{
   /// <summary>
   /// Where a mesh service parameter goes in the request. Lowercased, the names are the locations
   /// of the service description ("query", "header", "path", "body").
   /// </summary>
   internal enum MeshServiceParameterLocation
   {
      /// <summary>In the query string.</summary>
      Query,
      /// <summary>In a request header.</summary>
      Header,
      /// <summary>In the path of the URL.</summary>
      Path,
      /// <summary>In the request body.</summary>
      Body,
      /// <summary>In a form data field.</summary>
      FormData
   }
}
