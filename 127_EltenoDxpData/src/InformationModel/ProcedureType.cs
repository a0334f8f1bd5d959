/*
 * Classifies a procedure as Pre, Post or Query, valued 0, 1 and 2.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	internal enum ProcedureType
	{
		Pre,
		Post,
		Query
	}
}
