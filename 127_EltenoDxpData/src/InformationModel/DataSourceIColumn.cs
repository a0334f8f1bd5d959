/*
 * Base for data source items that carry an external data type. The type is given directly, left as
 * Undefined, or read from the "data-type" property of a service element. VerifyLoaded runs before
 * the type is returned.
 */
using System;
using System.Text;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using DataSourceElement = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElement;

namespace Elteno.Dxp.Data.InformationModel
{
	internal abstract class DataSourceIColumn : DataSourceItem
	{
		private readonly ExternalDataType dataType;

		private const string keyDataType = "data-type";

		protected DataSourceIColumn(Guid dataSourceId, string dataSourceName, string name, DataSourceItemType itemType, string relativePath)
			: base(dataSourceId, dataSourceName, name, itemType, relativePath)
		{
			// Items built from a bare name and path carry no type information, so their type is
			// Undefined.
			this.dataType = ExternalDataType.Undefined;
		}

		protected DataSourceIColumn(Guid dataSourceId, string dataSourceName, string name, DataSourceItemType itemType, string relativePath, bool attributesAreLoaded, ExternalDataType dataType)
			: base(dataSourceId, dataSourceName, name, itemType, relativePath, attributesAreLoaded)
		{
			this.dataType = dataType;
		}

		protected DataSourceIColumn(Guid dataSourceId, string dataSourceName, DataSourceElement element, DataSourceItemType itemType, string relativePath)
			: base(dataSourceId, dataSourceName, element, itemType, relativePath)
		{
			var props = GetProperties(element);

			var s = string.Empty;
			if (props.TryGetValue(keyDataType, out s))
			{
				// A missing property and a null or empty value both give Undefined; only a
				// non-empty string reaches DataTypes.Convert.
				if (string.IsNullOrEmpty(s))
				{
					dataType = ExternalDataType.Undefined;
				}
				else
				{
					dataType = DataTypes.Convert(s);
				}
			}
			else
			{
				dataType = ExternalDataType.Undefined;
			}
		}

		public ExternalDataType DataType
		{
			get
			{
				VerifyLoaded();
				return this.dataType;
			}
		}
	}
}
