using System;

namespace Elteno.Dxp.Application.Extension
{
	///<summary>
	///Represents the methods responsible for creating new objects.
	///</summary>
	///<param name="context">Context service provider for the created object.</param>
	///<returns>Newly created objects of type T.</returns>
	internal delegate T FactoryMethod<T>(IServiceProvider context);
}
