using System.Collections.Generic;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;
using System;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache {
	using DoNotUseOutsideAssemblyAttribute = Internal.DoNotUseOutsideAssemblyAttribute;

	/// <summary>
	/// Equality and hashing use only Id; Name and data types are ignored.
	/// </summary>
	[DoNotUseOutsideAssembly]
    internal class AggregationType {
		private string name;
		private string id;
		/// <summary>
		/// Stays null with the two-argument constructor, which means every data type is supported.
		/// </summary>
		private IList<ColumnElementDataType> dataTypes;

        /// <summary>
        /// Constructor for the aggregation type class. Will represent an aggregation type, for example COUNT.
        /// </summary>
        /// <param name="name"> The name of the aggregation type. What it will show on screen. </param>
        /// <param name="id"> The id of the aggregation type. </param>
        internal AggregationType(string name, string id) {
            this.name = name;
            this.id = id;
        }

        /// <summary>
        /// Constructor for the aggregation type class. Will represent an aggregation type, for example COUNT.
        /// </summary>
        /// <param name="name"> The name of the aggregation type. What it will show on screen. </param>
        /// <param name="id"> The id of the aggregation type. </param>
        /// <param name="dataTypes"> The data types that this aggregation is applicable to. Null means all data types. </param>
        internal AggregationType(string name, string id, IList<ColumnElementDataType> dataTypes)
            : this(name, id)
        {
            this.dataTypes = dataTypes;
        }

        public string Id {
            get { return id; }
        }

        public string Name {
            get { return name; }
        }

		public bool IsSupportedType(ColumnElementDataType dataType) {
			// A null list accepts every type, while an empty list accepts none.
			return (null == dataTypes || dataTypes.Contains(dataType));
		}

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a derived instance never equals a base one.
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            AggregationType t = obj as AggregationType;
            if (this.Id != null)
                return this.Id.Equals(t.Id);

            // Reached only when this Id is null, and then it is true only if the other Id is null
            // too.
            return this.Id == t.Id;
        }

        public override int GetHashCode()
        {
            if (this.Id != null)
                return Id.GetHashCode();

            return 0;
        }
    }
}
