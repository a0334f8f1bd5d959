/*
 * A query that can be closed, either permanently or not.
 */
namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm {
	internal interface IDraraNorLdmQuery {
		void Close(bool permanent);
	}
}
