namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// Sharing of data between thread workers required that the data is a cachable object to make sure that the supplier of the data 
	/// can create a way to tell that two requests for data are requesting the same data or not.
	/// </summary>
	internal class CacheableObjectWrapper
	{
		private readonly CacheableObject cacheableObject;

		public CacheableObjectWrapper(IDataCacheValueType dataCacheValueType)
		{
			// Reports the value's own size; Create then adds the 8-byte overhead.
			cacheableObject = CacheableObject.Create(dataCacheValueType, dataCacheValueType.SizeWithChildren);
		}

		public CacheableObjectWrapper(CacheableObject cacheableObject)
		{
			this.cacheableObject = cacheableObject;
		}

		public CacheableObject CacheableObject => cacheableObject;

		public override bool Equals(object obj)
		{
			var cacheableObject = obj as CacheableObjectWrapper;

			if (cacheableObject == null)
			{
				return false;
			}
			return this.cacheableObject.Equals(cacheableObject.CacheableObject);
		}

		public override int GetHashCode()
		{
			return ((23 * 37) + cacheableObject.GetHashCode());
		}
	}
}
