/*
 * Checks that a selected member value is kept when a search hides the row that would show that
 * member.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.SapBw;
using Xunit;

namespace Elteno.Dxp.Forms.Data.Adapters.SapBw.Tests
{
    public class MemberSearchSelectionTests
    {
        [Fact]
        public void SelectingAMemberTheSearchHidesKeepsTheValue()
        {
            var model = new HierarchyMembersTreeViewModel(false);
            model.HierarchyMembers = new List<MemberInfo>
            {
                new MemberInfo("[EU]", "Europe", "", true),
                new MemberInfo("[DE]", "Germany", "[EU]", true),
                new MemberInfo("[BER]", "Berlin", "[DE]", false),
                new MemberInfo("[HAM]", "Hamburg", "[DE]", false),
            };
            // After this search the visible rows are the ones the search leaves; the assertion at
            // the end confirms that none of them shows Berlin.
            model.Search("Hamburg");

            // Berlin is not among the rows the search leaves, so no row can show it.
            model.SelectedValue = new MemberVariableValue("[BER]", "Berlin");

            var value = Assert.IsType<MemberVariableValue>(model.SelectedValue);
            Assert.Equal("[BER]", value.Identifiers.Single());
            // The value survives although no node text contains Berlin, so the selection is held
            // in the model and not in a row.
            Assert.DoesNotContain(model.ViewNodes, node => (node.Text ?? string.Empty).Contains("Berlin"));
        }
    }
}
