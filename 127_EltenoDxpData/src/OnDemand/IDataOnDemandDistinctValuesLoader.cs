/*
 * Loads distinct values for an on-demand parameter; the Can method takes the same inputs except
 * the service provider.
 */
using System;
using System.Collections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand 
{
	internal interface IDataOnDemandDistinctValuesLoader
	{
		bool CanLoadDistinctValues(DataOnDemandParameter parameter, DataOnDemandSettings onDemandSettings);
		IList LoadDistinctValues(IServiceProvider serviceProvider, DataOnDemandParameter parameter, DataOnDemandSettings onDemandSettings);
	}

}
