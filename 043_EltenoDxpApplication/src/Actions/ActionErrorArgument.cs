using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// A value that holds execution error information.
	/// </summary>
	internal sealed class ActionErrorArgument : ActionArgument
	{
		/// <summary>
		/// Error arguments always count as set, since the base call passes hasValue true.
		/// </summary>
		private readonly string userErrorMessage;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="name">The name of the argument.</param>
		/// <param name="userErrorMessage">The message to present for the user.</param>
		public ActionErrorArgument(string name, string userErrorMessage)
			: base(name, true)
		{
			Robustness.ValidateArgumentNotNull(nameof(userErrorMessage), userErrorMessage);
			this.userErrorMessage = userErrorMessage;
		}

		/// <summary>
		///Not allowed.
		/// </summary>
		/// <returns></returns>
		public override string StringValue
		{
			// An error has no string form, so a fallback that reads StringValue on every argument
			// throws here.
			get { throw new System.InvalidOperationException("Currently not allowed."); }
		}

		/// <summary>
		/// The message suitable to present to the user.
		/// </summary>
		public string UserErrorMessage
		{
			get
			{
				return userErrorMessage;
			}
		}

		/// <summary>
		/// Creates a dto object that is suitable to send to the client.
		/// </summary>
		/// <returns></returns>
		public override Argument ToUiDto()
		{
			return new Argument(Name, ArgumentValueType.Error, userErrorMessage);
		}

		/// <summary>
		/// AddToBundle
		/// </summary>
		/// <param name="bundle"></param>
		public override void AddToBundle(JsonBundle bundle)
		{
		}
	}
}
