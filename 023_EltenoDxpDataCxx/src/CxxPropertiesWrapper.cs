/*
 * Holds one object of any type and returns it cast to whatever type the caller asks for.
 */
namespace Elteno.Dxp.Data.Cxx
{
	internal sealed class CxxPropertiesWrapper
	{
		private readonly object properties;

		public CxxPropertiesWrapper(object properties)
		{
			this.properties = properties;
		}

		public T Get<T>()
		{
			// Throws InvalidCastException when the stored object is not a T.
			return (T)this.properties;
		}
	}
}
