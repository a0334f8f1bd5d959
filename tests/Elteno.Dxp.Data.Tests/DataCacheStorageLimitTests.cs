using System;
using System.Collections.Generic;
using System.Reflection;
using Elteno.Dxp.Data.Collections;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The data cache keeps the size limit it was given when adds push it over that limit.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DataCacheStorageLimitTests
	{
		/// <summary>
		/// Room for ten items of 1000 bytes (each counts 60 bytes of overhead more): forty adds keep
		/// the ten newest items.
		/// </summary>
		[Fact]
		public void RepeatedOverflowsKeepTheLimit()
		{
			DataCacheStorage storage = DataCacheStorage.Instance;
			FieldInfo limitField = typeof(DataCacheStorage).GetField("maxBytesInCache", BindingFlags.Instance | BindingFlags.NonPublic);
			long oldLimit = (long)limitField.GetValue(storage);
			object owner = new object();
			var links = new List<DataCacheStorageLink>();
			try
			{
				storage.UpdateMaxStorageSize(0);
				storage.UpdateMaxStorageSize(10 * 1060);
				for (int i = 0; i < 40; i++)
				{
					links.Add(storage.AddObject(i, "item " + i, owner, 1000, 1000, TimeSpan.FromHours(1)));
				}

				Assert.Equal(10 * 1060L, (long)limitField.GetValue(storage));
				Assert.Equal(10, storage.TotalItemCount);
				Assert.True(storage.Get(links[39], out object newest));
				Assert.Equal("item 39", newest);
			}
			finally
			{
				foreach (DataCacheStorageLink link in links)
				{
					storage.Remove(link);
				}
				storage.UpdateMaxStorageSize(oldLimit);
				GC.KeepAlive(owner);
			}
		}
	}
}
