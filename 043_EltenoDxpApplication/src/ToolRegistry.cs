/*
 * Stores each registered tool twice: once in a map keyed by the tool's own type, which rejects
 * duplicates and serves direct lookup, and once in a GenericToolRegistry per context type, which
 * also holds the tool's menu item and group. Queries for a context type build a fresh registry
 * merged from that type and each base type carrying ToolContextAttribute, then filter it by menu
 * category or license. Reads and writes go through the base class's reading and modification
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application
{
	internal sealed class ToolRegistry : ExtensionRegistry
	{
		[DoNotUseOutsideAssemblyAttribute]
		internal ToolRegistry()
		{
		}

		[DoNotUseOutsideAssemblyAttribute]
		internal int Count
		{
			get
			{
				ValidateReadingAllowed();
				return tools.Count;
			}
		}

		/// <summary>
		/// Only an attribute declared on the type itself counts, because inherit is false, which is
		/// why GetRegistry tests each base type on its own.
		/// </summary>
		internal static bool IsToolContext(System.Type type)
		{
			return (type != null) && (type.GetCustomAttributes(typeof(ToolContextAttribute), false).Length > 0);
		}

		internal GenericToolRegistry<Tool> GetRegistry(System.Type toolContextType)
		{
			Robustness.ValidateArgumentNotNull("toolContextType", toolContextType);
			ValidateReadingAllowed();

			// The starting type must itself be a tool context, even if one of its base types
			// already is.
			if (!IsToolContext(toolContextType))
			{
				throw new ArgumentException("The parameter must be the type of a valid tool context.", "toolContextType");
			}

			var resultRegistry = new GenericToolRegistry<Tool>();

			var lookForType = toolContextType;

			// Walks up the BaseType chain from the given type and stops before object, so tools
			// registered for a base context type are merged in after those of the derived type.
			do
			{
				if (IsToolContext(lookForType))
				{
					// A tool-context type with no registered tools leaves registryInHierarchy null
					// here.
					registries.TryGetValue(lookForType, out var registryInHierarchy);

					resultRegistry.Merge(registryInHierarchy);
				}

				lookForType = lookForType.BaseType;
			}
			while (lookForType != typeof(object));

			return resultRegistry;
		}

		internal void Register(Tool tool, ToolGroup toolGroup = null)
		{
			Robustness.ValidateArgumentNotNull("tool", tool);
			ValidateModificationAllowed();

			if (!IsToolContext(tool.ContextType))
			{
				throw new NotSupportedException(
					Localization.FormatInvariant(
						"The context type {0} does not allow being the context of a tool.",
						tool.ContextType));
			}

			// RegisterTool throws on a duplicate tool type before any per-context registry is
			// touched, so a rejected tool leaves both maps unchanged.
			RegisterTool(tool);

			// The per-context registry is created when the first tool for that context type
			// registers.
			if (!registries.TryGetValue(tool.ContextType, out var registry))
			{
				registry = new GenericToolRegistry<Tool>();
				registries.Add(tool.ContextType, registry);
			}

			registry.Register(tool, tool.CreateMenuItem(), toolGroup);
		}

		internal TType Lookup<TType>() where TType : Tool
		{
			ValidateReadingAllowed();

			// The key is the exact runtime type the tool was registered under, so asking for a
			// base tool type finds nothing; a missing key leaves result null and the cast returns
			// null.
			tools.TryGetValue(typeof(TType), out var result);
			return (TType) result;
		}

		/// <summary>
		/// As an iterator, this checks licenses for null and reads the registry only once
		/// enumeration starts; tools come grouped by category in the order the categories are
		/// given.
		/// </summary>
		internal IEnumerable<Tool> GetLicensedTools(
			LicenseManager licenses,
			System.Type contextType,
			params MenuCategory[] toolCategories)
		{
			Robustness.ValidateArgumentNotNull("licenses", licenses);

			foreach (var category in toolCategories)
			{
				foreach (var tool in GetTools(category, contextType))
				{
					if (tool.IsLicensed(licenses))
					{
						yield return tool;
					}
				}
			}
		}

		internal IEnumerable<Tool> GetTools(MenuCategory toolCategory, System.Type contextType)
		{
			Robustness.ValidateNotNull(toolCategory);

			// A new merged registry is built every time this sequence is enumerated.
			GenericToolRegistry<Tool> registry = GetRegistry(contextType);

			foreach (var tool in registry.Entries.Select((e) => e.Value).Where((t) => t.Category == toolCategory))
			{
				yield return tool;
			}
		}

		/// <summary>
		/// Invokes an action for every tool registered for each known context type.
		/// </summary>
		/// <param name="getApp">Gets the application that the contexts are taken from.</param>
		/// <param name="toolAction">The action, called with the tool and a callback that gets its context.</param>
		internal void ForAllContextTools(Func<AnalysisApplication> getApp, Action<Tool, GetToolContextCallback> toolAction)
		{
			// Each callback calls getApp again when invoked, so it sees the current document; the
			// Page and VisualContent callbacks return null when there is no document or no active
			// page or visual.
			var contextAccessors = new[]
			{
				new Pair<
					System.Type,
					GetToolContextCallback>(typeof(AnalysisApplication), () => getApp()),
				new Pair<
					System.Type,
					GetToolContextCallback>(typeof(Document), () => getApp().Document),
				new Pair<
					System.Type,
					GetToolContextCallback>(
						typeof(Page),
						() => getApp().Document?.ActivePageReference),
				new Pair<
					System.Type,
					GetToolContextCallback>(
						typeof(VisualContent),
						() => getApp().Document?.ActiveVisualReference?.InternalContent)
			};

			foreach (var contextAccessor in contextAccessors)
			{
				// Each merged registry also includes tools registered for the tool-context base
				// types of that context type.
				foreach (var tool in GetRegistry(contextAccessor.First).Entries.Select(e => e.Value))
				{
					toolAction(tool, contextAccessor.Second);
				}
			}
		}

		private void RegisterTool(Tool tool)
		{
			var foundType = tool.GetType();
			if (tools.ContainsKey(foundType))
			{
				throw new ArgumentException(
					Localization.FormatInvariant("A tool with type '{0}' is already registered.", foundType), "tool");
			}
			tools.Add(foundType, tool);
		}

		internal IEnumerable<Tool> AllTools
		{
			get
			{
				ValidateReadingAllowed();
				return tools.Values;
			}
		}

		private readonly Dictionary<System.Type, Tool> tools = new Dictionary<System.Type, Tool>();

		private readonly Dictionary<System.Type, GenericToolRegistry<Tool>> registries = new Dictionary<System.Type, GenericToolRegistry<Tool>>();
	}
}
