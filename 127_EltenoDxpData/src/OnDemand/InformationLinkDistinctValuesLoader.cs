/*
 * Gives the data-on-demand edit prompt distinct column values for an information link. Only filter
 * parameters qualify: their column id is converted and passed to the wrapped link, both for the
 * check and for the load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Services;
using Elteno.Dxp.Data.InformationModel;

namespace Elteno.Dxp.Data.OnDemand
{
	internal class InformationLinkDistinctValuesLoader : IDataOnDemandDistinctValuesLoader
	{
		private readonly InformationLinkElement informationLink;

		public InformationLinkDistinctValuesLoader(InformationLinkElement informationLink)
		{
			this.informationLink = informationLink;
		}

		public bool CanLoadDistinctValues(DataOnDemandParameter parameter, DataOnDemandSettings onDemandSettings)
		{
			// Any parameter that is not a filter parameter cannot offer values.
			var filterParameter = parameter as DataOnDemandFilterParameter;
			if (filterParameter == null)
			{
				return false;
			}
			return this.informationLink.CanLoadColumnValues(GuidConverter.Convert(filterParameter.ColumnId));
		}

		public IList LoadDistinctValues(IServiceProvider serviceProvider, DataOnDemandParameter parameter, DataOnDemandSettings allSettings)
		{
			var filterParameter = parameter as DataOnDemandFilterParameter;
			if (filterParameter == null)
			{
				// Null, not an empty list, is returned for parameters that are not filter
				// parameters.
				return null;
			}
			return this.informationLink.LoadColumnValues(serviceProvider, GuidConverter.Convert(filterParameter.ColumnId));
		}
	}
}
