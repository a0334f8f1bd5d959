/*
 * Carries out drag-and-drop rearrangements of a filter panel: reordering groups and filters inside
 * a table group, and moving filters between groups. Dragged items are read by index from a
 * FilterTransferMedium. Public Move methods wrap their work in a transaction on the panel's
 * Transactions and hand it to private Logic methods. Those methods resolve each medium entry to a
 * table group, then to its named sub group, falling back to the table group itself, and then to a
 * filter handle. Reordering inside a group always ends in MoveGroupMemberLogic, which computes the
 * Items.Move target from the positions of the member and the reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	internal sealed class FilterDragDropHelper
	{
		private readonly FilterPanel filterPanel;

		public FilterDragDropHelper(FilterPanel filterPanel)
		{
			this.filterPanel = filterPanel;
		}

		/// <summary>
		/// Matches by name through the panel's GetGroup, so a different group object with the same
		/// name also counts.
		/// </summary>
		public bool HasGroup(FilterGroup group)
		{
			Robustness.ValidateArgumentNotNull("group", group);
			return filterPanel.GetGroup(group.Name) != null;
		}

		/// <summary>
		/// Walks groups in ListGroups order and stops at the first match. FilterGroup.HasFilter
		/// compares filter names, not object identity.
		/// </summary>
		public bool HasFilter(Filter filter)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			bool result = false;
			foreach (FilterGroup @group in ListGroups())
			{
				if (!@group.HasFilter(filter))
				{
					continue;
				}
				result = true;
				break;
			}
			return result;
		}

		public void MoveGroupBefore(FilterGroup group, FilterGroupItem referenceItem)
		{
			Robustness.ValidateArgumentNotNull("group", group);
			Robustness.ValidateArgumentNotNull("referenceItem", referenceItem);
			// Both items must belong to the same table group, otherwise an ArgumentException is
			// thrown.
			if (group.TableGroup != referenceItem.TableGroup)
			{
				throw new ArgumentException("Can only move items in the same root group.");
			}
			FilterGroupItem referenceMember = null;
			// Looks up referenceItem among the table group's direct Items by reference. A filter
			// inside a sub group is not a direct item, so referenceMember stays null and null
			// reaches MoveGroupMemberLogic's argument check.
			foreach (FilterGroupItem item in group.TableGroup.Items)
			{
				if (item == referenceItem)
				{
					referenceMember = item;
				}
			}
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupLogic(group, referenceMember, true);
			});
		}

		/// <summary>
		/// Same checks and lookup as MoveGroupBefore, but the group is placed directly after the
		/// reference item.
		/// </summary>
		public void MoveGroupAfter(FilterGroup group, FilterGroupItem referenceItem)
		{
			Robustness.ValidateArgumentNotNull("group", group);
			Robustness.ValidateArgumentNotNull("referenceItem", referenceItem);
			if (group.TableGroup != referenceItem.TableGroup)
			{
				throw new ArgumentException("Can only move items in the same root group.");
			}
			FilterGroupItem referenceMember = null;
			foreach (FilterGroupItem item in group.TableGroup.Items)
			{
				if (item == referenceItem)
				{
					referenceMember = item;
				}
			}
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupLogic(group, referenceMember, false);
			});
		}

		/// <summary>
		/// Each resolved filter is appended to the target group by MoveFilterToGroup. That call
		/// throws if the filter's table group differs from the target's. Validation here runs
		/// inside the transaction.
		/// </summary>
		public void MoveFiltersToGroupFromMedium(FilterGroup group, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				Robustness.ValidateArgumentNotNull("group", group);
				Robustness.ValidateArgumentNotNull("medium", medium);
				for (int i = 0; i < medium.NumberOfFilters; i++)
				{
					string filterName = medium.GetFilterName(i);
					string groupName = medium.GetGroupName(i);
					string tableName = medium.GetTableName(i);
					TableGroup tableGroup = filterPanel.GetTableGroup(tableName);
					FilterGroup filterGroup = tableGroup.GetSubGroup(groupName);
					if (filterGroup == null)
					{
						filterGroup = tableGroup;
					}
					FilterHandle filter = filterGroup.GetFilter(filterName);
					MoveFilterToGroup(filter, group);
				}
			});
		}

		/// <summary>
		/// The four group-from-medium entry points differ only in the reference item (a group or a
		/// filter handle) and the insertBefore flag passed to MoveGroupsFromMediumLogic.
		/// </summary>
		public void MoveGroupsAfterGroupFromMedium(FilterGroup group, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupsFromMediumLogic(group, medium, false);
			});
		}

		public void MoveGroupsBeforeGroupFromMedium(FilterGroup group, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupsFromMediumLogic(group, medium, true);
			});
		}

		public void MoveGroupsAfterFilterFromMedium(FilterHandle filter, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupsFromMediumLogic(filter, medium, false);
			});
		}

		public void MoveGroupsBeforeFilterFromMedium(FilterHandle filter, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupsFromMediumLogic(filter, medium, true);
			});
		}

		/// <summary>
		/// Dragged filters go into the reference group's table group and are placed next to the
		/// reference group itself.
		/// </summary>
		public void MoveFiltersAfterGroupFromMedium(FilterGroup group, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveFiltersGroupFromMediumLogic(group, medium, false);
			});
		}

		public void MoveFiltersBeforeGroupFromMedium(FilterGroup group, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveFiltersGroupFromMediumLogic(group, medium, true);
			});
		}

		/// <summary>
		/// Dragged filters go into the reference filter's own parent group and are placed next to
		/// that filter.
		/// </summary>
		public void MoveFiltersAfterFilterInGroupFromMedium(FilterHandle filter, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveFiltersFilterInGroupFromMediumLogic(filter, medium, false);
			});
		}

		public void MoveFiltersBeforeFilterInGroupFromMedium(FilterHandle filter, FilterTransferMedium medium)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveFiltersFilterInGroupFromMediumLogic(filter, medium, true);
			});
		}

		/// <summary>
		/// Returns the handle that now represents the filter. If the filter is already in
		/// targetGroup, that is the same handle; otherwise it is the new handle from
		/// targetGroup.Add, appended at the end of the target's Items.
		/// </summary>
		public FilterHandle MoveFilterToGroup(FilterHandle filter, FilterGroup targetGroup)
		{
			Robustness.ValidateArgumentNotNull("targetGroup", targetGroup);
			Robustness.ValidateArgumentNotNull("filter", filter);
			if (filter.TableGroup != targetGroup.TableGroup)
			{
				throw new ArgumentException("Can only move items in the same root group.");
			}
			// Starts as the input handle, so the no-move case returns it unchanged.
			FilterHandle movedFilterHandle = filter;
			if (filter.ParentGroup != targetGroup)
			{
				// The Filter object moves, not the handle: Remove drops the old handle and Add
				// wraps fw in a new one.
				Filter fw = filter.FilterReference;
				filterPanel.Transactions.ExecuteTransaction(delegate
				{
					filter.ParentGroup.Remove(fw);
					movedFilterHandle = targetGroup.Add(fw);
				});
			}
			return movedFilterHandle;
		}

		/// <summary>
		/// Yields each table group followed by its SubGroups, one level below it.
		/// </summary>
		private IEnumerable<FilterGroup> ListGroups()
		{
			foreach (TableGroup tableGroup in filterPanel.TableGroups)
			{
				yield return tableGroup;
				foreach (FilterGroup subGroup in tableGroup.SubGroups)
				{
					yield return subGroup;
				}
			}
		}

		private void MoveGroupLogic(FilterGroup group, FilterGroupItem referenceMember, bool insertBefore)
		{
			FilterGroupItem member = null;
			// Finds the group among the table group's direct Items. A group that is not a direct
			// item leaves member null.
			foreach (FilterGroupItem item in group.TableGroup.Items)
			{
				if (item is FilterGroup && item == group)
				{
					member = item;
				}
			}
			MoveGroupMember(member, referenceMember, insertBefore);
		}

		private void MoveGroupsFromMediumLogic(FilterGroupItem filterGroupItem, FilterTransferMedium medium, bool insertBefore)
		{
			Robustness.ValidateArgumentNotNull("filterGroupItem", filterGroupItem);
			Robustness.ValidateArgumentNotNull("medium", medium);
			// Each group is moved through the public MoveGroupBefore or MoveGroupAfter against the
			// same reference, so each call opens a nested transaction. Inserting before keeps
			// medium order. Inserting after puts each later group directly after the reference,
			// ahead of earlier ones: A then B after R gives R,B,A.
			for (int i = 0; i < medium.NumberOfGroups; i++)
			{
				string groupName = medium.GetGroupName(i);
				string tableName = medium.GetTableName(i);
				TableGroup tableGroup = filterPanel.GetTableGroup(tableName);
				FilterGroup filterGroup = tableGroup.GetSubGroup(groupName);
				if (filterGroup == null)
				{
					filterGroup = tableGroup;
				}
				if (insertBefore)
				{
					MoveGroupBefore(filterGroup, filterGroupItem);
				}
				else
				{
					MoveGroupAfter(filterGroup, filterGroupItem);
				}
			}
		}

		private void MoveFiltersFilterInGroupFromMediumLogic(FilterHandle filter, FilterTransferMedium medium, bool insertBefore)
		{
			Robustness.ValidateArgumentNotNull("filter", filter);
			Robustness.ValidateArgumentNotNull("medium", medium);
			// When inserting after, the reference advances to each moved filter, so X then Y
			// dropped after R gives R,X,Y. When inserting before, the reference stays R, giving
			// X,Y,R.
			FilterHandle referenceMember = filter;
			FilterGroup parentGroup = filter.ParentGroup;
			// Loops over NumberOfFilters while reading filter names, one per filter entry in the
			// medium.
			for (int i = 0; i < medium.NumberOfFilters; i++)
			{
				string filterName = medium.GetFilterName(i);
				string groupName = medium.GetGroupName(i);
				string tableName = medium.GetTableName(i);
				TableGroup tableGroup = filterPanel.GetTableGroup(tableName);
				FilterGroup filterGroup = tableGroup.GetSubGroup(groupName);
				if (filterGroup == null)
				{
					filterGroup = tableGroup;
				}
				FilterHandle movedFilter = filterGroup.GetFilter(filterName);
				MoveFilterToGroup(movedFilter, parentGroup);
				// Looks the handle up again by name, because MoveFilterToGroup may have replaced
				// it. The first handle with that name in parentGroup is used.
				movedFilter = parentGroup.GetFilter(filterName);
				if (insertBefore)
				{
					MoveGroupMember(movedFilter, referenceMember, true);
					continue;
				}
				MoveGroupMember(movedFilter, referenceMember, false);
				referenceMember = movedFilter;
			}
		}

		private void MoveFiltersGroupFromMediumLogic(FilterGroup referenceGroup, FilterTransferMedium medium, bool insertBefore)
		{
			Robustness.ValidateArgumentNotNull("referenceGroup", referenceGroup);
			Robustness.ValidateArgumentNotNull("medium", medium);
			FilterGroupItem referenceMember = null;
			// The reference is the group's own entry among its table group's Items.
			foreach (FilterGroupItem item in referenceGroup.TableGroup.Items)
			{
				if (item is FilterGroup && item == referenceGroup)
				{
					referenceMember = item;
				}
			}
			for (int i = 0; i < medium.NumberOfFilters; i++)
			{
				string filterName = medium.GetFilterName(i);
				string groupName = medium.GetGroupName(i);
				string tableName = medium.GetTableName(i);
				TableGroup tableGroup = filterPanel.GetTableGroup(tableName);
				FilterGroup filterGroup = tableGroup.GetSubGroup(groupName);
				if (filterGroup == null)
				{
					filterGroup = tableGroup;
				}
				FilterHandle filter = filterGroup.GetFilter(filterName);
				// Uses the returned handle, since a move between groups creates a new one.
				FilterHandle filterHandle = MoveFilterToGroup(filter, referenceGroup.TableGroup);
				if (insertBefore)
				{
					MoveGroupMember(filterHandle, referenceMember, true);
					continue;
				}
				MoveGroupMember(filterHandle, referenceMember, false);
				referenceMember = filterHandle;
			}
		}

		/// <summary>
		/// Also called from inside the outer transactions of the medium methods, so its own
		/// transaction is nested there.
		/// </summary>
		internal void MoveGroupMember(FilterGroupItem member, FilterGroupItem referenceMember, bool insertBefore)
		{
			filterPanel.Transactions.ExecuteTransaction(delegate
			{
				MoveGroupMemberLogic(member, referenceMember, insertBefore);
			});
		}

		/// <summary>
		/// Member and reference must be distinct, must share a parent group, and must both be found
		/// in that group's Items; otherwise an ArgumentException is thrown.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", Justification = "Current implementation is garuanteed not to overflow.")]
		private static void MoveGroupMemberLogic(FilterGroupItem member, FilterGroupItem referenceMember, bool insertBefore)
		{
			Robustness.ValidateArgumentNotNull("member", member);
			Robustness.ValidateArgumentNotNull("referenceMember", referenceMember);
			if (member == referenceMember)
			{
				throw new ArgumentException("The member and referenceMember arguments cannot be the same object.");
			}
			if (member.ParentGroup != referenceMember.ParentGroup)
			{
				throw new ArgumentException("Both member and referenceMember must be contained in the same group.");
			}
			FilterGroup parentGroup = member.ParentGroup;
			int memberIndex = parentGroup.Items.IndexOf(member);
			if (memberIndex == -1)
			{
				throw new ArgumentException("The member does not exist in the collection.");
			}
			int referenceIndex = parentGroup.Items.IndexOf(referenceMember);
			if (referenceIndex == -1)
			{
				throw new ArgumentException("The referenceMember does not exist in the collection.");
			}
			// When moving forward, taking out the member shifts the reference down one. So before
			// targets referenceIndex - 1 and after targets referenceIndex. With A,B,C,D: A (0)
			// before C (2) targets 1 and gives B,A,C,D; A after C targets 2 and gives B,C,A,D.
			if (memberIndex < referenceIndex)
			{
				if (insertBefore)
				{
					parentGroup.Items.Move(memberIndex, referenceIndex - 1);
				}
				else
				{
					parentGroup.Items.Move(memberIndex, referenceIndex);
				}
			}
			else if (insertBefore)
			{
				// When moving backwards, the member takes the reference's index and pushes it down
				// one: D (3) before B (1) gives A,D,B,C.
				parentGroup.Items.Move(memberIndex, referenceIndex);
			}
			else
			{
				// Moving backwards, the reference keeps its index, so after means index referenceIndex + 1.
				// Example: D (3) after A (0) gives A,D,B,C.
				parentGroup.Items.Move(memberIndex, referenceIndex + 1);
			}
		}
	}
}
