using System;

using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// A <see cref="SerializablePromptRequest"/> can be used to prompt for spesific info. Classes using this type of prompt model needs to call see 
	/// <see cref="PromptModelRequestor.HandleResponse(object)"/>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class SerializablePromptRequest
	{
		readonly Func<object, object> invokeDelegate;
		object promptModel;

		/// <summary>
		/// Create a new serializable prompt request. 
		/// </summary>
		/// <param name="promptModel">The prompt model. This needs to be serializable</param>
		/// <param name="invokeDelegate">A function that will be called when promptModel is invoked. This is called from <see cref="PromptForMissingResourcesDataSourceService"/></param>
		public SerializablePromptRequest(object promptModel, Func<object, object> invokeDelegate = null)
		{
			Robustness.ValidateArgumentNotNull("promptModel", promptModel);
			// Checked up front because the model may have to be serialized when the prompt is
			// handled.
			Robustness.Validate(promptModel.GetType().IsSerializable, "The prompt model must be serializable");
			this.promptModel = promptModel;
			this.invokeDelegate = invokeDelegate;
		}

		/// <summary>
		/// Gets the underlying prompt model
		/// </summary>
		public object PromptModel
		{
			get
			{
				return promptModel;
			}
			internal set
			{
				promptModel = value;
			}
		}

		/// <summary>
		/// Invokes any registered delegates using the input argument
		/// </summary>
		public object Invoke(object arg)
		{
			// Throws when the request was created without a delegate.
			return invokeDelegate(arg);
		}
	}
}
