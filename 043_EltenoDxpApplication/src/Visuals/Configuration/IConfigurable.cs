using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using ConfigurableDocumentNode = Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode.IConfigurableNode;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	/// <summary>
	/// Extension exposing configurable nodes under a Guid id.
	/// </summary>
	internal interface IConfigurable
	{
		/// <summary>
		/// Returns the Id for the IConfigurable node extation. 
		/// </summary>
		Guid Id { get; }

		/// <summary>
		/// Nodes the configuration panel can edit.
		/// </summary>
		IEnumerable<ConfigurableDocumentNode> GetConfigurableNodes();

		/// <summary>
		/// Fires when the nodes change.
		/// </summary>
		Trigger GetNodeTrigger();
	}
}
