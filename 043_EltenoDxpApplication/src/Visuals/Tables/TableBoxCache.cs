using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Styles;

namespace Elteno.Dxp.Application.Visuals.Tables
{
	/// <summary>
	/// The TableBoxCache allow the caller to store a style for given index of CellClassFlag, it also has a lock that can
	/// be used to make it thread safe.
	///
	/// Please be prepared to write your own cache if you require a Thread-Safe implementation. The goal with this cache is
	/// to not use locks.
	/// </summary>
	internal sealed class TableBoxCache
	{
		/// <summary>
		/// The cache has no synchronization of its own; callers that share it across threads must
		/// hold CacheLock.
		/// </summary>
		readonly Dictionary<string, Box> cache = new Dictionary<string, Box>();
		public object CacheLock { get; } = new object();
		/// <summary>
		/// Adding a key that already exists throws, so check with TryGetBox first.
		/// </summary>
		public void AddBox(Box box, CellClassFlag classFlag, string individualStyle = "")
		{
			var key = GetKey(classFlag, individualStyle);
			cache.Add(key, box);
		}

		public bool TryGetBox(out Box box, CellClassFlag classFlag, string individualStyle = "")
		{
			var key = GetKey(classFlag, individualStyle);
			return cache.TryGetValue(key, out box);
		}

		public void Clear()
		{
			cache.Clear();
		}

		/// <summary>
		/// The key joins the numeric flag with the style string, so two different pairs can produce
		/// the same key, such as flag 1 with "2" and flag 12 with "".
		/// </summary>
		static string GetKey(CellClassFlag classFlag, string individualStyle = "")
		{
			return ((int)classFlag)+individualStyle;
		}
	}
}
