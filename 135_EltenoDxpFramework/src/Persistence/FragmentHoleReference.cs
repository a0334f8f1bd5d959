using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Framework.Persistence {
	/// <summary>
	/// This class is used by the FragmentHoleSurrogateSelector class to exchange
	/// objects on serialization. It's meant solely for internal use by the
	/// persistence framework.
	/// </summary>
	[Serializable]
	[Internal.DoNotUseOutsideAssembly]
	[PersistenceVersion(8, 0)]
	sealed internal class FragmentHoleReference : ISerializable {

		private long holeId;

		internal long Id {
			get { return this.holeId; }
		}

		internal FragmentHoleReference(long id) {
			this.holeId = id;
		}

		/// <summary>
		/// Reads the same "Id" entry that GetObjectData writes; renaming it on one side breaks
		/// loading of saved files.
		/// </summary>
		internal FragmentHoleReference(SerializationInfo info, StreamingContext context) {
			holeId = info.GetInt64("Id");
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Id", Id);
		}
	}
}
