/*
 * Bundles what a transformation prompt needs: the transformation's loading view, the import
 * context and the input metadata. The base constructor then builds a replacement prompt request
 * from the model. The generic subclass adds the typed transformation and wraps a creator that
 * takes the typed model into the base's untyped callback. Without a creator, the replacement
 * prompt is null.
 */
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using System;

namespace Elteno.Dxp.Data.Transformations
{
	internal abstract class TransformationPromptModel
	{
		private readonly CxxViewResult inputMeta;

		protected TransformationPromptModel(
			TransformationLoadingView transformationView,
			SnapshotSafeImportContext importContext,
			Func<TransformationPromptModel, PromptRequest> replacementPromptModelCreator,
			CxxViewResult inputMeta)
		{
			this.inputMeta = inputMeta;
			TransformationView = transformationView;
			ImportContext = importContext;
			// Called last, so the creator sees the other properties already set. The generic
			// subclass's Transformation is still unassigned here, because base constructors run
			// before the derived body.
			ReplacementPromptModel = replacementPromptModelCreator.Invoke(this);
		}

		public TransformationLoadingView TransformationView { get; }

		public CxxViewResult InputMeta => inputMeta;

		public SnapshotSafeImportContext ImportContext { get; }

		public PromptRequest ReplacementPromptModel { get; }
	}

	internal sealed class TransformationPromptModel<T> :
		TransformationPromptModel
		where T : DataTransformation
	{
		public TransformationPromptModel(
			T transformation,
			TransformationLoadingView transformationView,
			SnapshotSafeImportContext importContext,
			CxxViewResult inputMeta) : this(transformation, transformationView, importContext, inputMeta, null)
		{ }

		public TransformationPromptModel(
			T transformation,
			TransformationLoadingView transformationView,
			SnapshotSafeImportContext importContext,
			CxxViewResult inputMeta,
			Func<TransformationPromptModel<T>, PromptRequest> replacementPromptModelCreator
		) : base(transformationView, importContext,
			t => replacementPromptModelCreator?.Invoke((TransformationPromptModel<T>)t), inputMeta)
		{
			Transformation = transformation;
		}

		public T Transformation { get; }
	}
}
