/*
 * Gives values by row index for a column signature, together with a trigger tied to changes in
 * those values.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data
{
	internal interface IRowValueProvider
	{
		Trigger GetValuesChangedTrigger();
		DataColumnSignature DataColumnSignature { get; }
		DataValue GetValue(int index);
	}
}
