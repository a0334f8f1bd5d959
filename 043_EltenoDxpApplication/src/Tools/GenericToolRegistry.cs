using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Tools
{
	/// <summary>
	/// The tools of one tool context: each tool under its menu item, and the menu tree the items
	/// are arranged in, starting at <see cref="RootGroup"/>.
	/// </summary>
	/// <typeparam name="T">The type of the tools.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class GenericToolRegistry<T>
	{
		private readonly Dictionary<ToolMenuItem, T> entries = new Dictionary<ToolMenuItem, T>();

		private readonly ToolGroup rootGroup = ToolGroup.CreateRootGroup();

		/// <summary>
		/// Gets the tools by their menu item.
		/// </summary>
		internal IDictionary<ToolMenuItem, T> Entries
		{
			get { return entries; }
		}

		/// <summary>
		/// Gets the root of the menu tree.
		/// </summary>
		internal ToolGroup RootGroup
		{
			get { return rootGroup; }
		}

		/// <summary>
		/// Registers the tool under its menu item, placed in the group with the id of
		/// <paramref name="toolGroup"/>, or at the root when the group is null.
		/// </summary>
		internal void Register(T tool, ToolMenuItem menuItem, ToolGroup toolGroup)
		{
			entries.Add(menuItem, tool);
			if (toolGroup == null)
			{
				rootGroup.AddSubitem(menuItem);
				return;
			}

			ToolGroup group;
			if (!rootGroup.TryGetDescendant(toolGroup.Id, out group))
			{
				group = CreateEmptyCopy(toolGroup);
				rootGroup.AddSubgroup(group);
			}

			group.AddSubitem(menuItem);
		}

		/// <summary>
		/// Adds the tools and menu tree of another registry to this one; groups with the same id are
		/// joined. A null registry adds nothing.
		/// </summary>
		internal void Merge(GenericToolRegistry<T> other)
		{
			if (other == null)
			{
				return;
			}

			foreach (KeyValuePair<ToolMenuItem, T> entry in other.entries)
			{
				if (!entries.ContainsKey(entry.Key))
				{
					entries.Add(entry.Key, entry.Value);
				}
			}

			MergeGroup(rootGroup, other.rootGroup);
		}

		private static void MergeGroup(ToolGroup target, ToolGroup source)
		{
			foreach (ToolGroup sourceSubgroup in source.Subgroups)
			{
				ToolGroup targetSubgroup = target.Subgroups.FirstOrDefault(g => g.Id == sourceSubgroup.Id);
				if (targetSubgroup == null)
				{
					targetSubgroup = CreateEmptyCopy(sourceSubgroup);
					target.AddSubgroup(targetSubgroup);
				}

				MergeGroup(targetSubgroup, sourceSubgroup);
			}

			// The menu items themselves are shared, since the entries are looked up by them.
			foreach (ToolMenuItem item in source.Subitems)
			{
				target.AddSubitem(item);
			}
		}

		private static ToolGroup CreateEmptyCopy(ToolGroup group)
		{
			return group.Image == null
				? new ToolGroup(group.Id, group.Text, group.Priority)
				: new ToolGroup(group.Id, group.Text, group.Image, group.Priority);
		}
	}
}
