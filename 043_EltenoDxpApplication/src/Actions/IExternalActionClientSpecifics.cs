using Elteno.Dxp.Data;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// The client-specific parts of editing an external action: the dialogs that only some clients
	/// (the installed client, not the web client) can show.
	/// </summary>
	internal interface IExternalActionClientSpecifics
	{
		/// <summary>
		/// Gets a value that determines if the client supports <see cref="EditCustomExpression"/>.
		/// </summary>
		bool SupportsEditCustomExpression { get; }

		/// <summary>
		/// Gets a value that determines if the client supports <see cref="SelectDocumentProperty"/>.
		/// </summary>
		bool SupportsSelectDocumentProperty { get; }

		/// <summary>
		/// Lets the user edit the custom expression of an input.
		/// </summary>
		/// <param name="input">The action input to change.</param>
		/// <param name="sourceTable">The table the expression is evaluated against.</param>
		/// <param name="expression">The expression to edit.</param>
		/// <param name="limiting">The limiting data to use (can be null for 'No Marking').</param>
		void EditCustomExpression(ValueInput input, DataTable sourceTable, string expression, JsonBundle limiting);

		/// <summary>
		/// Lets the user select the document property that supplies the value of an input.
		/// </summary>
		/// <param name="input">The action input to change.</param>
		/// <param name="selectedProperty">The name of the currently selected property.</param>
		void SelectDocumentProperty(ValueInput input, string selectedProperty);
	}
}
