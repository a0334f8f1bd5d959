/*
 * Describes a configurable node: its metadata, one Trigger for metadata and one for properties,
 * its context and add menu entries, and its configurable properties, each paired with a boolean.
 * IConfigurableVisualization adds the Visualization behind such a node.
 */
using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
namespace Elteno.Dxp.Application.Visuals.Configuration.ConfigurableNode
{
    internal interface IConfigurableNode
    {
        ConfigurableNodeMetadata Metadata { get; }
        Trigger GetMetadataTrigger();
        Trigger GetPropertiesTrigger();
        IEnumerable<ConfigurableNodeAction> GetContextMenuItems();
        IEnumerable<ConfigurableNodeAddAction> GetAddMenuItems();
        IEnumerable<(IConfigurableProperty, bool)> GetConfigurableProperties();
    }
    internal interface IConfigurableVisualization : IConfigurableNode
    {
        Visualization Visualization { get; }
    }
}
