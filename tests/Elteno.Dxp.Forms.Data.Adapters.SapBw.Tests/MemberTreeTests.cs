/*
 * Tests HierarchyMembersTreeViewModel over a four-member hierarchy: Europe over Germany over
 * Berlin and Hamburg. The third MemberInfo argument names the parent's key, and an empty string
 * marks the root. One test sets the value before the members are loaded and expects the full path
 * back. The other uses multi-selection, switches the node text to keys and then clears the
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Adapters.SapBw;
using Xunit;

namespace Elteno.Dxp.Forms.Data.Adapters.SapBw.Tests
{
    public class MemberTreeTests
    {
        private static List<MemberInfo> Members()
        {
            return new List<MemberInfo>
            {
                new MemberInfo("[EU]", "Europe", "", true),
                new MemberInfo("[DE]", "Germany", "[EU]", true),
                new MemberInfo("[BER]", "Berlin", "[DE]", false),
                new MemberInfo("[HAM]", "Hamburg", "[DE]", false),
            };
        }

        [Fact]
        public void APreselectedMemberComesBackWithItsLineage()
        {
            var model = new HierarchyMembersTreeViewModel(false);
            // The value is known before the members are loaded, as when a saved analysis opens.
            model.SelectedValue = new MemberVariableValue("[BER]", "Berlin");
            model.HierarchyMembers = Members();

            var value = Assert.IsType<MemberVariableValue>(model.SelectedValue);
            Assert.Equal("[BER]", value.Identifiers.Single());
            // The path runs from the root down: [EU] as Germany's parent, [DE] as Berlin's parent,
            // then [BER] itself.
            Assert.Equal(new[] { "[EU]", "[DE]", "[BER]" }, value.Path);
        }

        [Fact]
        public void MultiSelectionGivesEveryPickedMemberAndTheTreeShowsTheChosenStyle()
        {
            var model = new HierarchyMembersTreeViewModel(true);
            model.HierarchyMembers = Members();
            model.SelectedValue = new MultiMemberVariableValue(new List<MemberVariableValue>
            {
                new MemberVariableValue("[BER]", "Berlin"),
                new MemberVariableValue("[HAM]", "Hamburg"),
            });

            var value = Assert.IsType<MultiMemberVariableValue>(model.SelectedValue);
            // The identifiers are sorted before comparing, so the check does not depend on the
            // order of selection.
            Assert.Equal(new[] { "[BER]", "[HAM]" }, value.Identifiers.OrderBy(i => i));

            // Showing keys turns the node texts into the members' keys.
            model.ValueDisplayStyle = new StandardValueDisplayFormat(ValueDisplayOption.Key);
            // With the Key option the root node shows EU, without the brackets of its identifier
            // [EU].
            Assert.Contains(model.ViewNodes, node => node.Text == "EU");

            // Nothing selected gives no value.
            model.SelectedValue = null;
            Assert.Null(model.SelectedValue);
        }
    }
}
