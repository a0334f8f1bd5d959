using System.Collections.Generic;


namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// This class maintains the mapping between Ids and objects and is used
	/// during deserialization to map Ids to objects.
	/// </summary>
	internal class FragmentHoleBinder
	{
		/// <summary>
		/// Keyed by hole id. Binding the same id again replaces the earlier entry.
		/// </summary>
		private Dictionary<long,
		KeyValuePair<FragmentHoleInfo, object>> objectMap =new Dictionary<long, KeyValuePair<FragmentHoleInfo, object>>();

		/// <summary>
		/// Returns null both for an unknown id and for an id bound to null.
		/// </summary>
		internal object GetBoundObject(long holeId)
		{
			if (objectMap.ContainsKey(holeId))
			{
				return objectMap[holeId].Value;
			}
			else
			{
				return null;
			}
		}

		public void Bind(FragmentHoleInfo holeInfo, object obj)
		{
			objectMap[holeInfo.Id] = new KeyValuePair<FragmentHoleInfo, object>(holeInfo, obj);
		}


	}
}
