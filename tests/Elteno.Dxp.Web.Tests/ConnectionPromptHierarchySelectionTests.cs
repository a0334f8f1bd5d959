using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Web.Forms.Data;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// A hierarchy prompt of a data connection that loads more members of a level: a value chosen
	/// elsewhere in the hierarchy is chosen among the new members too, and the values the prompt
	/// reports stay the chosen ones.
	/// </summary>
	public class ConnectionPromptHierarchySelectionTests
	{
		private static DataHierarchyNode Node(int value, bool selected = false, bool limited = false, bool hasMoreChildren = false, params DataHierarchyNode[] children)
		{
			var node = new DataHierarchyNode
			{
				DataValue = new KeyValuePair<DataValueType, object>(DataValueType.Int, value),
				Text = value.ToString(),
				InvariantText = value.ToString(),
				IsSelected = selected,
				IsLimited = limited,
				HasMoreChildren = hasMoreChildren,
			};
			foreach (var child in children)
				node.Children.Add(child);
			return node;
		}

		private static MutableValuesNode Values(int value, params MutableValuesNode[] children)
		{
			var node = new MutableValuesNode { Value = value, Text = value.ToString(), InvariantText = value.ToString() };
			foreach (var child in children)
				node.Children.Add(child);
			return node;
		}

		[Fact]
		public void IntegerMemberChosenElsewhereIsChosenAmongLoadedMembersAndItsAncestorsStayPartlyChosen()
		{
			// Year 2020 is partly chosen: of its months 1 and 2, month 1 is chosen; month 2 has more
			// members to load.
			DataHierarchyNode year = Node(2020, true, true, false,
				Node(1, true),
				Node(2, hasMoreChildren: true));
			var root = new DataHierarchyNode();
			root.Children.Add(year);
			// The server's members under month 2 are 1 and 3.
			var loader = new ConnectionPromptHierarchyLoader(branch => Values(2020, Values(1), Values(2, Values(1), Values(3))).AsImmutable(), root);

			loader.LoadData(year, CancellationToken.None);

			Assert.True(year.Children[1].Children[0].IsSelected);
			Assert.False(year.Children[1].Children[1].IsSelected);
			// The whole year is not chosen: only the two members of value 1.
			var chosen = loader.GetSelectedValues().Select(v => string.Join("/", v.Path)).OrderBy(p => p);
			Assert.Equal(new[] { "2020/1", "2020/2/1" }, chosen);
		}
	}
}
