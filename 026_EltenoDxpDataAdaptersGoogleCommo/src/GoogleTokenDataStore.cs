using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Json;
using Google.Apis.Util.Store;
using Newtonsoft.Json;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	/// <summary>
	/// Implements the Google IDataStore, which is used for storing and retrieving access and refresh tokens.
	/// </summary>
	internal class GoogleTokenDataStore : IDataStore
	{
		/// <summary>
		/// Static and shared across all instances, keyed by the original token text, so a refreshed
		/// token is visible to every store created with that same original token.
		/// </summary>
		private static readonly Dictionary<string, string> SupersededTokens = new Dictionary<string, string>();

		private string token;

		public GoogleTokenDataStore(string token = null)
		{
			this.token = token;
		}

		/// <summary>
		/// Stores a given key/value pair. 
		/// Note that a token is assigned to only one key at a time, i.e. there is a 1:1 correlation between the adapter
		/// and a Google user.
		/// </summary>
		public Task StoreAsync<T>(string key, T value)
		{
			string serializedValue = NewtonsoftJsonSerializer.Instance.Serialize(value);
			// When the store was created without a token, the first value stored becomes its
			// token; after that, new values are recorded as replacements for it.
			if (token == null)
			{
				token = serializedValue;
			}
			else
			{
				// Locking is needed because the dictionary is shared by every instance.
				lock (SupersededTokens)
				{
					SupersededTokens[token] = serializedValue;
				}
			}

			return Task.Delay(0);
		}

		/// <summary>
		/// This method has no implementation and always returns immediately as soon as it is called.
		/// </summary>
		/// <typeparam name="T">The type to delete from storage.</typeparam>
		/// <param name="key">Key to delete from store.</param>
		public Task DeleteAsync<T>(string key)
		{
			return Task.Delay(0);
		}

		/// <summary>
		/// This method returns the stored token in object format if found or returns an empty(default) object if not.
		/// </summary>
		public Task<T> GetAsync<T>(string key)
		{
			var taskCompletionSource = new TaskCompletionSource<T>();
			try
			{
				if (token == null)
				{
					taskCompletionSource.SetResult(default);
				}
				else
				{
					string requestedToken;
					lock (SupersededTokens)
					{
						if (!SupersededTokens.TryGetValue(token, out requestedToken))
						{
							requestedToken = token;
						}
					}

					taskCompletionSource.SetResult(NewtonsoftJsonSerializer.Instance.Deserialize<T>(requestedToken));
				}
			}
			catch (JsonException ex)
			{
				taskCompletionSource.SetException(ex);
			}

			return taskCompletionSource.Task;
		}

		/// <summary>
		/// This method has no implementation and always returns immediately as soon as it is called.
		/// </summary>
		public Task ClearAsync()
		{
			return Task.Delay(0);
		}
	}
}
