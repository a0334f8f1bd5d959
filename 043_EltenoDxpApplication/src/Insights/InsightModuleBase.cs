using System;
using System.Collections.Generic;

using log4net;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Insights
{
	/// <summary>
	/// Base class for implementing an insight module.
	/// </summary>
	[DoNotUseOutsideAssembly]
	abstract class InsightModuleBase : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(InsightModuleBase));

		/// <summary>
		/// This set holds the inputs this module has already handled. AcceptsInput checks it so
		/// that work is not repeated, and clones copy it.
		/// </summary>
		private readonly HashSet<InsightInput> processedInputs;
		private readonly Guid modelId;

		#region Public members
		/// <summary>
		/// Releases the unmanaged resources and disposes of the managed resources used by Elteno.Dxp.Application.Insights.InsightModuleBase object.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Clones the <see cref="InsightModuleBase"/>. Overridden by concrete class types.
		/// </summary>
		public abstract InsightModuleBase CloneCore();
		
		internal abstract InsightModuleBase Clone();

		/// <summary>
		/// Gets a value indicating whether the module is still valid, i.e.
		/// whether its underlying model is still attached to the document tree.
		/// </summary>
		internal abstract bool IsValid { get; }
		#endregion

		/// <summary>
		/// Method executed to generate/modify insights. This method should be overridden and
		/// calculate insights based on the input object.
		/// </summary>
		/// <param name="input">The input to the module.</param>
		/// <returns>Any created/modified insights.</returns>
		internal abstract Insight[] ExecuteCore(InsightInput input);

		/// <summary>
		/// Gets a value indicating whether the insight module accepts a given input document node.
		/// </summary>
		/// <param name="input">The document node to check.</param>
		/// <returns>Indicates whether the plan accepts it as input.</returns>
		protected abstract bool AcceptsInputCore(InsightInput input);

		/// <summary>
		/// Constructs the insight module based on a GUID
		/// </summary>
		/// <param name="modelId"></param>
		internal InsightModuleBase(Guid modelId)
		{
			this.modelId = modelId;
			this.processedInputs = new HashSet<InsightInput>();
		}

		/// <summary>
		/// Constructs the insight module as a copy of another.
		/// </summary>
		/// <param name="module">The original to copy from.</param>
		protected InsightModuleBase(InsightModuleBase module)
		{
			this.modelId = module.ModelId;
			// The set is copied rather than shared, so new inputs handled by a clone do not mark
			// the original as done.
			this.processedInputs = new HashSet<InsightInput>(module.processedInputs);
		}

		/// <summary>
		/// Gets the ID of the document node associated with the module.
		/// </summary>
		internal virtual Guid ModelId
		{
			get { return this.modelId; }
		}

		/// <summary>
		/// Gets a key identifying this module and the model it's attached to.
		/// </summary>
		internal string Key
		{
			// Example: a module type named Foo attached to node id 1b2c... gives "Foo-1b2c...";
			// two modules of the same type on the same node share a key.
			get { return string.Format("{0}-{1}", GetType().Name, ModelId); }
		}

		/// <summary>
		/// Executes the module against a given input.
		/// </summary>
		/// <param name="input">The input, i.e. the document node it is requested to process insights for.</param>
		/// <returns>All insights created, including any temporary Empty or Undetermined insights.</returns>
		internal Insight[] Execute(InsightInput input)
		{
			try
			{
				// Rejected or already processed inputs return an empty array, not null.
				var result = Array.Empty<Insight>();
				
				// Can the module accept the node?
				if (AcceptsInput(input))
				{
					if (Logger.IsDebugEnabled)
					{
						Logger.Debug(string.Format("Executing insight module '{0}' for input {1}.", GetType().Name, input));
					}

					// Then calculate the insights.
					result = ExecuteCore(input);
					// The input is marked as processed only after ExecuteCore returns normally. A
					// failing input is therefore retried on the next call.
					lock (this)
					{
						// Mark the input node as processed by this module.
						this.processedInputs.Add(input);
					}
				}
				
				return result;
			}
			catch (ProgressCanceledException)
			{
				// Cancellation is passed on to the caller so that an aborted run is not logged and
				// swallowed as a module failure.
				throw;
			}
			catch (Exception e)
			{
				// Any other failure is logged, and the module then returns no insights, so one bad
				// module does not stop the others.
				Logger.Error(string.Format("Insight module {0} failed for input {1}.", GetType().Name, input), e);
				return Array.Empty<Insight>();
			}
		}

		/// <summary>
		/// Adds an input as processed to the module.
		/// </summary>
		/// <param name="input">The input to add.</param>
		internal void AddProcessedInput(InsightInput input)
		{
			// This write takes no lock, unlike the write in Execute, so it must not race with
			// Execute on the same module.
			this.processedInputs.Add(input);
		}

		/// <summary>
		/// Gets a value indicating whether this module should be considered when the document
		/// has been updated and wants the Insight Tool to check the latest status.
		/// </summary>
		/// <param name="input">The document node that has been updated.</param>
		/// <returns>True if the module needs to process the document node.</returns>
		internal bool AcceptsInput(InsightInput input)
		{
			// Have we already processed this node?
			return !this.processedInputs.Contains(input) // If already done for this input, there is no point doing the work again.
				&& AcceptsInputCore(input);
		}

		/// <summary>
		/// Returns a trigger that determines when a non-restartable <see cref="Insight"/> should not be kept any longer and restarted with new input.
		/// </summary>
		internal virtual Trigger GetAbsoluteRestartTrigger()
		{
			// By default a module never forces a restart; subclasses override this to opt in.
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Returns a trigger that determines when a restartable Insight should restart with new input.
		/// </summary>
		internal virtual Trigger GetConditionalRestartTrigger()
		{
			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Gets a serializable object containing all the state needed to recreate the module
		/// ready-to-go even when the state is still loading. Additionally, anything that
		/// require the state to be final (such as expression evaluation) must also be stored
		/// inside the returned object.
		/// </summary>
		/// <returns></returns>
		internal virtual object GetConditionalRestartState()
		{
			// Null means that the module keeps no restart state.
			return null;
		}
	}

	/// <summary>
	/// Base class for creators of insight modules, declaring which clients the modules support.
	/// </summary>
	abstract class InsightModuleCreator
	{
		/// <summary>
		/// Gets the clients that the creator supports.
		/// </summary>
		internal virtual ClientType[] SupportedClients
		{
			get
			{
				// A new array is built on every call. Creators that do not override this are
				// registered for both clients.
				return new ClientType[]
						   {
							   ClientType.DesktopClient,
							   ClientType.WebPlayer
						   };
			}
		}
	}
}
