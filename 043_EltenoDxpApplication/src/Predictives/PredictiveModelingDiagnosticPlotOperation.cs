/*
 * Defines a serializable document operation that reruns a predictive modeling diagnostic plot for
 * a given document, page and set of plot parameters. The document, page and parameters are
 * undoable properties saved by GetObjectData. The broken flag is a runtime property that is not
 * saved; it is recomputed from the page reference. Execute calls the tool's diagnostic plot
 * executor only while the operation is not broken, so an operation whose page reference is null
 * does nothing.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Predictives
{
	[PersistenceVersion(11, 0)]
	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class PredictiveModelingDiagnosticPlotOperation : DocumentOperation
	{
		public abstract class PropertyNames : DocumentOperation.PropertyNames
		{
			public static readonly PropertyName DocumentReference = CreatePropertyName("Document");
			public static readonly PropertyName PageReference = CreatePropertyName("Page");
			public static readonly PropertyName PlotParameters = CreatePropertyName("PlotParameters");
		}

		/// <summary>
		/// Not serialized because the value is derived: both constructors rebuild it through
		/// InitRuntimeProperties.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> isBroken;

		private readonly UndoableCrossReferenceProperty<Document> document;
		private readonly UndoableCrossReferenceProperty<Page> page;
		private readonly UndoableProperty<PredictiveModelingDiagnosticPlotParameters> parameters;


		public PredictiveModelingDiagnosticPlotOperation(
			Document document, Page modelPage, PredictiveModelingDiagnosticPlotParameters parameters)
		{
			Robustness.ValidateArgumentNotNull("document", document);
			// A null document or page fails argument validation. A detached one throws
			// InvalidOperationException before any property is created.
			if (!document.IsAttached)
			{
				throw new InvalidOperationException("Cannot create an action that referes to a document that is not attached.");
			}

			Robustness.ValidateArgumentNotNull("modelPage", modelPage);
			if (!modelPage.IsAttached)
			{
				throw new InvalidOperationException("Cannot create an action that referes to a page that is not attached.");
			}

			CreateProperty(PropertyNames.PageReference, out page, modelPage);
			CreateProperty(PropertyNames.DocumentReference, out this.document, document);
			CreateProperty(PropertyNames.PlotParameters, out this.parameters, parameters);
			// Runs last, after the page property it depends on exists.
			InitRuntimeProperties(out isBroken);
		}

		public PredictiveModelingDiagnosticPlotOperation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.DocumentReference, out document);
			DeserializeProperty(info, context, PropertyNames.PageReference, out page);
			DeserializeProperty(info, context, PropertyNames.PlotParameters, out parameters);
			InitRuntimeProperties(out isBroken);
		}

		public Document DocumentReference
		{
			get { return document.Value; }
		}

		public Page PageReference
		{
			get { return page.Value; }
		}

		public PredictiveModelingDiagnosticPlotParameters Parameters
		{
			get { return parameters.Value; }
		}

		public override bool IsBroken
		{
			get { return isBroken.Value; }
		}

		internal override bool HasRegistredView
		{
			get { return false; }
		}

		internal override void Execute(ExecutionContext executionContext)
		{
			if (!IsBroken)
			{
				// Passes the stored document, page and parameters to the tool's static executor.
				PredictiveModelingTool.DiagnosticPlotExecutor(DocumentReference, PageReference, Parameters);
			}
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, document);
			SerializeProperty(info, context, page);
			SerializeProperty(info, context, parameters);
		}

		private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = delegate(DocumentNode node)
		{
			// Example: if the page reference resolves to null, IsBroken is true and Execute skips
			// the plot.
			return ((PredictiveModelingDiagnosticPlotOperation)node).PageReference == null;
		};

		private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;

		private static Trigger IsBrokenTrigger_(DocumentNode node)
		{
			// The broken flag is recomputed whenever the page reference property changes.
			return Trigger.CreatePropertyTrigger(node, PropertyNames.PageReference);
		}

		private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken)
		{
			CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
		}
	}
}
