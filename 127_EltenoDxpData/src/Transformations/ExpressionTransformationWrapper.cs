using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Represents an abstract base class for a data table transformation step that wraps an expression transformation.
	/// </summary>
	[Serializable, PersistenceVersion(3, 0)]
	[ApiVersion("7.10.0")]
    public abstract class ExpressionTransformationWrapper : DataTransformation
	{
		/// <summary>
		/// The wrapped step is owned by this instance; the copy constructor and
		/// AsExpressionTransformation clone it so no two wrappers share one.
		/// </summary>
		private readonly ExpressionTransformation expressionTransformation;

		/// <summary>
		/// Gets a value indicating whether the user should be prompted for input.
		/// </summary>
		[Protected]
		internal abstract bool ShouldPrompt { get; }

		/// <summary>
		/// Creates a data history step for this transformation.
		/// </summary>
		protected abstract override void GenerateDataHistoryCore(DataHistoryBuilder builder);

		/// <summary>
		/// Creates a new expression transformation.
		/// </summary>
		[Protected]
		internal ExpressionTransformationWrapper()
		{
			expressionTransformation = new ExpressionTransformation();
		}

		/// <summary>
		/// Creates a deep copy of another expression transformation.
		/// </summary>
		/// <param name="other">the other.</param>
		[Protected]
		internal ExpressionTransformationWrapper(ExpressionTransformationWrapper other)
			: base(other)
		{
			// Clone rather than share, so edits to the copy's expression never change the source
			// step.
			expressionTransformation = (ExpressionTransformation)other.expressionTransformation.Clone();
		}

		/// <summary>
		/// Returns a copy of the wrapped expression transformation.
		/// </summary>
		[ApiVersion("7.10.0")]
		public ExpressionTransformation AsExpressionTransformation()
		{
			// Callers get a clone; changing it does not alter this step. Internal code uses the
			// ExpressionTransformation property for the live instance.
			return (ExpressionTransformation)expressionTransformation.Clone();
		}

		/// <summary>
		/// Sealed so every subclass answers exactly as the wrapped expression step does.
		/// </summary>
		internal sealed override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn)
		{
			return expressionTransformation.DoesAddRowsOriginColumnSurvive(inputOriginColumn);
		}

		internal sealed override bool MayHaveDifferentOutputEvenIfInputIsIdentical()
		{
			return expressionTransformation.MayHaveDifferentOutputEvenIfInputIsIdentical();
		}

		/// <summary>
		/// Connects <paramref name="input"/> to a <see cref="DataRowReader"/> that produces the output data.
		/// </summary>
		/// <param name="importContext">The import context.</param>
		/// <param name="input">The input of the transformation step.</param>
		/// <returns>A connection from the input to the output of the transformation step.</returns>
		[SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "logic")]
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", MessageId = "ownedData")]
		protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input)
		{
			PromptService promptService = importContext.PromptService;

			// A prompt is shown when the subclass asks for one, or always when the prompt mode is
			// Always.
			bool showPrompt = ShouldPrompt || promptService.PromptMode == PromptMode.Always;

			List<object> prompts = new List<object>();
			var ownedData = new DisposableCollection();

			// No prompt model is built unless prompting is allowed, even if ShouldPrompt is true;
			// other modes fall through and add nothing.
			if (promptService.IsPromptingAllowed)
			{
				switch (promptService.PromptMode)
				{
					case PromptMode.Allowed:
					case PromptMode.Always:
						{
							if (showPrompt)
							{
								ExistingViewLoadingView loadingView;
								// The loading view is created only for the prompt model; ownedData
								// collects disposables that the connection then owns.
								prompts.Add(CreateLoadingViewPromptModel(importContext, input, ownedData, out loadingView));
							}

							break;
						}
				}
			}

			// The reader is created lazily by the delegate, so nothing reads the input until the
			// connection asks for output.
			return DataTransformationConnection.CreateConnection(
				delegate { return CreateReader(input, importContext, LoadReport); },
				prompts, ownedData);
		}

		internal sealed override TransformationLoadingView CreateLoadingView(LoadingView input,
																			 SnapshotSafeImportContext importContext)
		{
			// The accessor lambda casts back to this wrapper type, so it must only be given
			// wrappers. The validity delegate is passed only when a subclass overrides
			// HasSpecificValidityCalculation.
			return new ExpressionTransformationLoadingView(
				input,
				this,
				importContext.GetService<CxxSession>(),
				importContext.GetService<GlobalMethodRegistry>(),
				importContext.GetService<IDataPropertyRegistry>(),
				HasSpecificValidityCalculation ? new SpecificValidityCalculation(SpecificValidityCalculation) : null,
				t => ((ExpressionTransformationWrapper)t).ExpressionTransformation,
				importContext.GetService<IPendingViewRequestsTrackerService>()
			);
		}

		/// <summary>
		/// Implemented if the thing generates specificValidities,
		/// </summary>
		[Protected]
		internal virtual bool HasSpecificValidityCalculation
		{
			// Subclasses that override SpecificValidityCalculation must also return true here, or
			// the calculation is not passed to the loading view.
			get { return false; }
		}

		/// <summary>
		/// Performs the extra validity computations.
		/// </summary>
		[Protected]
		internal virtual void SpecificValidityCalculation(
			ExpressionTransformationCombination combination,
			PartialDataLoadReport loadReport,
			CxxSession session,
			IDataPropertyRegistry propertyRegistry,
			GlobalMethodRegistry methodRegistry)
		{
		}

		internal DataRowReader CreateReader(DataRowReader inputReader, ImportContext importContext,
			PartialDataLoadReport loadReport)
		{
			IDataPropertyRegistry registry = importContext.GetServiceInternal<IDataPropertyRegistry>();

			return new ExpressionTransformationReader(
				inputReader,
				registry,
				expressionTransformation,
				importContext,
				loadReport,
				(combination, report, session, propRegistry, globalMethodRegistry) =>
				{
					// Reset the reader on each pass
					inputReader.Reset();
					// The input is reset before each pass so the subclass calculation reads from
					// the first row again.
					this.SpecificValidityCalculation(combination, report, session, propRegistry, globalMethodRegistry);
				}
			);
		}

		/// <summary>
		/// Gets the ExpressionTransformation being wrapped by this class.
		/// </summary>
		[Protected]
		internal ExpressionTransformation ExpressionTransformation
		{
			get { return expressionTransformation; }
		}

		#region Serialization and persistence

		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionTransformationWrapper"/> class.
		/// </summary>
		/// <param name="info">The data needed to serialize or deserialize an object.</param>
		/// <param name="context">Describes the source and destination of a given serialized stream, and provides an additional caller-defined context.</param>
		[Protected]
		internal ExpressionTransformationWrapper(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData, or saved documents cannot be
			// loaded.
			expressionTransformation = (ExpressionTransformation)info.GetValue("ExpressionTransformation", typeof(ExpressionTransformation));
		}

		/// <summary>
		/// When implemented in a derived class, serializes the object.
		/// </summary>
		/// <param name="info">A System.Runtime.Serialization.SerializationInfo object containing the data needed to serialize the object.</param>
		/// <param name="context">A System.Runtime.Serialization.StreamingContext object containing the stream where the formatter will serialize the object.</param>
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The base data is written first; the key "ExpressionTransformation" is read back by
			// the serialization constructor.
			info.AddValue("ExpressionTransformation", expressionTransformation, typeof(ExpressionTransformation));
		}

		#endregion
	}
}
