/*
 * Covers the multidimensional adapters. It checks MDX name escaping and splitting, and the
 * translation of filter expressions to MDX text. It checks how SSAS settings build a connection
 * string, and that SSAS and Essbase settings read back from the XML their WriteToXml produces. It
 * also checks SAP BW display formats and member trees. RoundTrip writes settings with an XmlWriter
 * and parses the text back into the element the settings constructors read.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Essbase;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query;
using Elteno.Dxp.Data.Adapters.SapBw;
using Elteno.Dxp.Data.Adapters.Ssas;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Tests
{
    public class CubeAdapterTests
    {
        [Fact]
        public void MdxNamesAreEscapedAndSplitBack()
        {
            // A closing bracket is doubled inside the brackets.
            Assert.Equal("[Sales]]2]", "Sales]2".MakeMdxSafeName());

            // A qualified identifier splits into its escaped parts, which unescape back.
            Assert.True(MdxCommons.TrySplitQualifiedIdentifier("[Time].[Year]]s].[2020]", out IList<string> parts));
            // The three parts keep their brackets and escaping; the middle one is "[Year]]s]"
            // until unescaped.
            Assert.Equal(3, parts.Count);
            Assert.True(MdxCommons.TryUnescapeIdentifier(parts[1], out string unescaped));
            Assert.Equal("Year]s", unescaped);

            // An unterminated bracket is no identifier.
            Assert.False(MdxCommons.TrySplitQualifiedIdentifier("[Time].[Year", out _));
        }

        [Fact]
        public void FiltersTranslateToMdxConditions()
        {
            var sales = new MeasureReference(new MdolapMeasureMetadata("[Measures].[Sales]", "Sales", null, MeasureType.Regular, true));
            var cost = new MeasureReference(new MdolapMeasureMetadata("[Measures].[Cost]", "Cost", null, MeasureType.Regular, true));
            // Each binary expression wraps both operands in parentheses and puts the operator
            // between them.
            var builder = new MdxExpressionBuilder();

            Assert.Equal(
                "(([Measures].[Sales]) > (100)) AND (([Measures].[Cost]) > (5))",
                builder.Translate(new AndExpression(new GreaterThanExpression(sales, new IntegerValue(100)), new GreaterThanExpression(cost, new IntegerValue(5)))));

            // Two equal sides collapse into one condition.
            var same = new GreaterThanExpression(sales, new IntegerValue(100));
            // An AND of two identical operands is written once, with no AND.
            Assert.Equal("([Measures].[Sales]) > (100)", builder.Translate(new AndExpression(same, same)));

            // Quotes inside a string literal are doubled.
            Assert.Equal("\"a\"\"b\"", builder.Translate(new StringValue("a\"b")));
        }

        [Fact]
        public void AMeasureMinusItselfKeepsTheOperator()
        {
            var sales = new MeasureReference(new MdolapMeasureMetadata("[Measures].[Sales]", "Sales", null, MeasureType.Regular, true));

            // Subtraction is not simplified: the same measure on both sides still gives the full
            // expression, unlike the AND collapse.
            Assert.Equal("([Measures].[Sales]) - ([Measures].[Sales])", new MdxExpressionBuilder().Translate(new SubtractExpression(sales, sales)));
        }

        [Fact]
        public void SsasConnectionStringCarriesServerDatabaseCredentialsAndLocale()
        {
            // The connection string puts the parts in a fixed order. Provider and the flattened
            // property come first, then Data Source, Initial Catalog, the credentials and the
            // locale. The cube name is not part of it.
            var settings = new SsasConnectionSettings("https://cube.example/olap/msmdpump.dll", false, "Sales", "Cube", 1033, null, true);
            Assert.Equal(
                "Provider=MSOLAP;DbpropMsmdFlattened2=true;Data Source=https://cube.example/olap/msmdpump.dll;Initial Catalog=Sales;User ID=u;Password=p;LocaleIdentifier=1033;",
                settings.BuildConnectionString(new AdapterCredentialsValue("u", "p")));

            // Without credentials or database the optional parts are left out.
            var plain = new SsasConnectionSettings("olapserver", true, null, null, null, null, true);
            // With a null database and null credentials only the provider, flattened property and
            // data source are written.
            Assert.Equal("Provider=MSOLAP;DbpropMsmdFlattened2=true;Data Source=olapserver;", plain.BuildConnectionString(null));

            // Credentials are refused for a server that is not reached over HTTP.
            Assert.Throws<DataAdapterMethodException>(() => plain.BuildConnectionString(new AdapterCredentialsValue("u", "p")));
        }

        [Fact]
        public void SsasSettingsSurviveTheDocumentXml()
        {
            var settings = new SsasConnectionSettings("olapserver", false, "Sales", "Cube", 1053, 120, false);
            // The settings constructor reads back what WriteToXml wrote, after a trip through XML
            // text.
            var read = new SsasConnectionSettings(RoundTrip(settings.WriteToXml));

            Assert.Equal("olapserver", read.ServerName);
            Assert.Equal("Sales", read.DatabaseName);
            Assert.Equal("Cube", read.CubeName);
            Assert.False(read.IntegratedSecurity);
            Assert.Equal(1053, read.LocaleIdentifier);
            Assert.Equal(120, read.CommandTimeout);
            Assert.False(read.MdxAllowSetsInWhere);
        }

        [Fact]
        public void EssbaseSettingsSurviveTheDocumentXml()
        {
            // The name and alias flags are both on and no format string is passed, so the
            // constructor derives MemberDisplayFormatString itself.
            var settings = new EssbaseConnectionSettings("essbase:1423", false, "Sample", "Basic", true, "Default", true, null, "Accounts", 600000, true);
            var read = new EssbaseConnectionSettings(RoundTrip(settings.WriteToXml));

            Assert.Equal("essbase:1423", read.ServerAddress);
            Assert.Equal("Sample", read.ApplicationName);
            Assert.Equal("Basic", read.CubeName);
            Assert.True(read.UseAliases);
            Assert.Equal("Default", read.AliasTableName);
            // Compared with the original's derived value rather than a literal, so the check holds
            // whatever that derived format is.
            Assert.Equal(settings.MemberDisplayFormatString, read.MemberDisplayFormatString);
            Assert.Equal("Accounts", read.DesignatedAccountDimension);
            Assert.Equal(600000, read.OperationTimeout);
            Assert.True(read.AllowMdxAggregation);

            // Without both name and alias shown there is no member display format.
            Assert.Null(new EssbaseConnectionSettings("s", true, "a", "c", false, null, false, "{0} ({1})", null, 1, false).MemberDisplayFormatString);
        }

        [Fact]
        public void SapBwStandardDisplayFormatsShowKeyOrText()
        {
            // Create gives a format and a null error on success, and a null format and an error
            // message on failure.
            var key = ValueDisplayFormat.Create("Key", null, null, true, out string error);
            Assert.Null(error);
            // The key format takes the last bracketed part of the unique name, "BER", and ignores
            // the caption.
            Assert.Equal("BER", ((StandardValueDisplayFormat)key).Format("Berlin", "[0CITY].[BER]"));

            var text = (StandardValueDisplayFormat)ValueDisplayFormat.Create("Text", null, null, true, out error);
            Assert.Equal("Berlin", text.Format("Berlin", "[0CITY].[BER]"));
            // A blank caption falls back to the unique name.
            Assert.Equal("[0CITY].[BER]", text.Format(" ", "[0CITY].[BER]"));

            // An unknown format gives no format and an error message.
            Assert.Null(ValueDisplayFormat.Create("Shape", null, null, true, out error));
            // The unknown name "Shape" gives a non-empty error message.
            Assert.False(string.IsNullOrEmpty(error));

            // The key drops a trailing hierarchy node suffix.
            Assert.Equal("ABC", StandardValueDisplayFormat.GetKey("[0CITY].[ABC1HIER_NODE]"));
        }

        [Fact]
        public void SapBwMembersBuildATreeUnderTheirParents()
        {
            // An empty parent string makes a member a root; the others hang under the member whose
            // unique name they give as parent.
            var members = new List<MemberInfo>
            {
                new MemberInfo("[EU]", "Europe", "", true),
                new MemberInfo("[DE]", "Germany", "[EU]", true),
                new MemberInfo("[BER]", "Berlin", "[DE]", false),
                new MemberInfo("[US]", "United States", "", false),
            };

            // The factory receives a null member for the tree's root, so m?.Caption gives that
            // root a null caption. The second delegate attaches each child to its parent node.
            var tree = MemberInfo.BuildHierarchy<Node>(members, (m, parent) => new Node(m?.Caption), (parent, child) => parent.Children.Add(child));

            Assert.Null(tree.Caption);
            Assert.Equal(new[] { "Europe", "United States" }, tree.Children.ConvertAll(c => c.Caption));
            // Berlin sits three levels down: root to Europe to Germany to Berlin.
            Assert.Equal("Berlin", tree.Children[0].Children[0].Children[0].Caption);
        }

        /// <summary>
        /// Disposing the writer at the end of the using block flushes the XML text before it is
        /// parsed. The document element is returned for the settings constructors to read.
        /// </summary>
        private static XmlElement RoundTrip(System.Action<XmlWriter> write)
        {
            var text = new StringWriter();
            using (var writer = XmlWriter.Create(text))
            {
                write(writer);
            }

            var document = new XmlDocument();
            document.LoadXml(text.ToString());
            return document.DocumentElement;
        }

        /// <summary>
        /// A minimal tree node for BuildHierarchy: a caption and a child list filled by the add
        /// delegate.
        /// </summary>
        private sealed class Node
        {
            public Node(string caption)
            {
                Caption = caption;
            }

            public string Caption { get; }

            public List<Node> Children { get; } = new List<Node>();
        }
    }
}
