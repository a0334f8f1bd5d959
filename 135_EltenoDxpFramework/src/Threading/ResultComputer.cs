/*
 * Computes an output from an input and a model, where the model must be a DocumentNode.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Threading {
	internal delegate TOutput ResultComputer<TModel, TInput, TOutput>(TModel documentNode, TInput input)
		where TModel : DocumentNode;
}
