/*
 * Creates the view for a virtual join views model and reports whether a given view of that model
 * can be edited.
 */
namespace Elteno.Dxp.Data.Access.Modeling
{
	internal interface IModelingViewHandler
	{
		bool SupportsEditView(VirtualJoinViewsModel model, VirtualJoinView view);
		object CreateView(VirtualJoinViewsModel model);
	}
}
