using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	/// <summary>
	/// One panel property, passed to and from the frontend as JSON.
	/// </summary>
	interface IConfigurableProperty
	{
		/// <summary>
		/// Gets the invariant name
		/// </summary>
		PropertyInvariantName InvariantName { get; }

		/// <summary>
		/// Gets the id of a multi selection.
		/// </summary>
		string MultiSelectId { get; } 

		/// <summary>
		/// Gets the node document node.
		/// </summary>
		DocumentNode Node { get; }
		
		/// <summary>
		/// Gets the object from the node
		/// </summary>
		/// <param name="documentNode">the document node to get the object from</param>
		object Get(DocumentNode documentNode);

		/// <summary>
		/// Returns a dictionary with the selectable axes and their keys used by the frontend
		/// </summary>
		Dictionary<AxisTrayKey, Axis> GetAxes();

		/// <summary>
		/// Gets the as json.
		/// </summary>
		/// <param name="documentNode">The document node.</param>
		string GetJson(DocumentNode documentNode);

		/// <summary>
		/// Strips any multi-select properties from the json property.
		/// </summary>
		string StripMultiSelectProperties(string json);

		/// <summary>
		/// Gets the onchange trigger.
		/// </summary>
		Trigger GetOnChangeTrigger();

		/// <summary>
		/// Gets the search strings.
		/// </summary>
		/// <param name="documentNode">The document node.</param>
		IEnumerable<string> GetSearchStrings(DocumentNode documentNode);

		/// <summary>
		/// Sets the json on the node
		/// </summary>
		/// <param name="json">The json to set</param>
		(string invalidProperty, bool restoreValue) Set(string json);
	}
}
