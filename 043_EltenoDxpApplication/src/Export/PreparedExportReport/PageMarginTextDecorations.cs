/*
 * Holds the margin text for pages of a prepared export report: a header and a footer, each with
 * left, center and right areas, plus one title area and one info area. The constructor registers
 * the four sections as read-only document properties and fills in default text. The
 * deserialization constructor restores them by name, and GetObjectData writes them back under the
 * same names, so those three places must stay in step. GetAreas and GetArea expose the eight
 * single areas by position, and the Is...Visible methods report whether a section has any
 * non-empty area.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [PersistenceCompatibilityTypeAdded(33, 0)]
    [PersistenceVersion(33, 0)]
    [Serializable]
    internal sealed class PageMarginTextDecorations : DocumentNode
    {
        /// <summary>
        /// These fields are readonly and set only through the out parameters in the two
        /// constructors, so a section object is never swapped later; callers edit its content in
        /// place.
        /// </summary>
        private readonly DecorationSection<OuterMarginTextDecoration> header;
        private readonly DecorationSection<OuterMarginTextDecoration> footer;
        private readonly DecorationSection<MarginTextDecorationArea> title;
        private readonly DecorationSection<MarginTextDecorationArea> infoArea;

        public PageMarginTextDecorations()
        {
            CreateReadOnlyProperty(PrivatePropertyNames.Header, new DecorationSection<OuterMarginTextDecoration>(), out this.header);
            CreateReadOnlyProperty(PrivatePropertyNames.Footer, new DecorationSection<OuterMarginTextDecoration>(), out this.footer);
            CreateReadOnlyProperty(PrivatePropertyNames.Title, new DecorationSection<MarginTextDecorationArea>(), out this.title);
            CreateReadOnlyProperty(PrivatePropertyNames.InfoArea, new DecorationSection<MarginTextDecorationArea>(), out this.infoArea);

            // Default text is set only for newly created decorations. The deserialization
            // constructor skips this, so a restored report keeps its saved text. The center areas
            // and the info area keep whatever a new section starts with.
            Footer.Content.Right.Text = MarginTextDecorationArea.PageNumberOfTotal;
            Title.Content.Text = @"${Report.PageTitle}";
            Header.Content.Left.Text = @"${Report.Title}";
            Header.Content.Right.Text = @"${Report.Date}";
        }

        /// <summary>
        /// Reads each section under the same PrivatePropertyNames key that GetObjectData writes it
        /// with. No defaults are applied here.
        /// </summary>
        public PageMarginTextDecorations(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Header, out this.header);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Footer, out this.footer);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Title, out this.title);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.InfoArea, out this.infoArea);
        }

        public DecorationSection<OuterMarginTextDecoration> Header
        {
            get
            {
                return this.header;
            }
        }

        public DecorationSection<OuterMarginTextDecoration> Footer
        {
            get
            {
                return this.footer;
            }
        }

        public DecorationSection<MarginTextDecorationArea> Title
        {
            get
            {
                return this.title;
            }
        }

        public DecorationSection<MarginTextDecorationArea> InfoArea
        {
            get
            {
                return this.infoArea;
            }
        }


        #region SerializationRelated members

        /// <summary>
        /// The base data is written first, then the four sections. A new section needs a matching
        /// line here, in the deserialization constructor and in the default constructor.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Header, this.header);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Footer, this.footer);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Title, this.title);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.InfoArea, this.infoArea);
        }

        /// <summary>
        /// This class is abstract with a protected constructor, so it is never instantiated; it
        /// only carries the static keys. The key strings are what is stored in serialized data, so
        /// renaming one changes the persisted format.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            internal static readonly PropertyName Header = CreatePropertyName(@"Header");
            internal static readonly PropertyName Footer = CreatePropertyName(@"Footer");
            internal static readonly PropertyName Title = CreatePropertyName(@"Title");
            internal static readonly PropertyName InfoArea = CreatePropertyName(@"InfoArea");
        }

        #endregion


       
        /// <summary>
        /// Yields lazily in a fixed order: header left, center and right, then title, info area,
        /// then footer left, center and right. Each pair holds the same area object that GetArea
        /// returns for that position. Because this is an iterator, the areas are read when
        /// enumeration runs, not when the method is called.
        /// </summary>
        public IEnumerable<KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>> GetAreas()
        {
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.HeaderLeft, Header.Content.Left);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.HeaderCenter, Header.Content.Center);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.HeaderRight, Header.Content.Right);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.Title, Title.Content);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.InfoArea, InfoArea.Content);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.FooterLeft, Footer.Content.Left);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.FooterCenter, Footer.Content.Center);
            yield return new KeyValuePair<MarginTextDecorationPosition, MarginTextDecorationArea>(MarginTextDecorationPosition.FooterRight, Footer.Content.Right);
        }

        /// <summary>
        /// True as soon as any one of the three header areas is not empty; for example, a header
        /// with only its right area filled still counts as visible. The || operator stops at the
        /// first non-empty area.
        /// </summary>
        public bool IsHeaderVisible()
        {
            return Header.Content.Left.IsEmpty == false || Header.Content.Center.IsEmpty == false || Header.Content.Right.IsEmpty == false;
        }

        /// <summary>
        /// Follows the same rule as IsHeaderVisible, applied to the three footer areas.
        /// </summary>
        public bool IsFooterVisible()
        {
            return Footer.Content.Left.IsEmpty == false || Footer.Content.Center.IsEmpty == false || Footer.Content.Right.IsEmpty == false;
        }

        /// <summary>
        /// The title and the info area each hold a single area, so their visibility is just that
        /// area's IsEmpty negated.
        /// </summary>
        public bool IsTitleVisible()
        {
            return Title.Content.IsEmpty == false;
        }

        public bool IsInfoAreaVisible()
        {
            return InfoArea.Content.IsEmpty == false;
        }

        /// <summary>
        /// Maps each position to the same area that GetAreas pairs it with. A position outside the
        /// eight listed cases returns null instead of throwing, so callers passing other values
        /// must check for null.
        /// </summary>
        public MarginTextDecorationArea GetArea(MarginTextDecorationPosition position)
        {
            switch (position)
            {
                case MarginTextDecorationPosition.HeaderLeft:
                    return Header.Content.Left;
                case MarginTextDecorationPosition.HeaderCenter:
                    return Header.Content.Center;
                case MarginTextDecorationPosition.HeaderRight:
                    return Header.Content.Right;
                case MarginTextDecorationPosition.Title:
                    return Title.Content;
                case MarginTextDecorationPosition.InfoArea:
                    return InfoArea.Content;
                case MarginTextDecorationPosition.FooterLeft:
                    return Footer.Content.Left;
                case MarginTextDecorationPosition.FooterCenter:
                    return Footer.Content.Center;
                case MarginTextDecorationPosition.FooterRight:
                    return Footer.Content.Right;
                default:
                return null;
            }
        }
    }
}
