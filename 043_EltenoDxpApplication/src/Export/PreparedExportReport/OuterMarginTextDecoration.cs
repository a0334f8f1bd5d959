/*
 * Groups the left, center and right margin text areas of one sheet margin under a single document
 * node. All three are read-only child properties: created empty in the default constructor, and
 * restored and written under the Left, Center and Right names during serialization. The references
 * never change after construction, so callers edit the content through each area's own properties.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityTypeAdded(33, 0)]
    internal sealed class OuterMarginTextDecoration : DocumentNode
    {
        /// <summary>
        /// Assigned only through the out parameters in the constructors.
        /// </summary>
        private readonly MarginTextDecorationArea left;
        private readonly MarginTextDecorationArea center;
        private readonly MarginTextDecorationArea right;
        public OuterMarginTextDecoration()
        {
            CreateReadOnlyProperty(PrivatePropertyNames.Left, new MarginTextDecorationArea(), out this.left);
            CreateReadOnlyProperty(PrivatePropertyNames.Center, new MarginTextDecorationArea(), out this.center);
            CreateReadOnlyProperty(PrivatePropertyNames.Right, new MarginTextDecorationArea(), out this.right);
        }

        /// <summary>
        /// Must read the same names, in matching form, that GetObjectData writes.
        /// </summary>
        internal OuterMarginTextDecoration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Left, out this.left);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Center, out this.center);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Right, out this.right);
        }

        public MarginTextDecorationArea Left
        {
            get { return left; }
        }

        public MarginTextDecorationArea Center
        {
            get { return center; }
        }

        public MarginTextDecorationArea Right
        {
            get { return right; }
        }



        /// <summary>
        /// Writes the base data first, then each area under its name.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Left, this.left);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Center, this.center);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Right, this.right);
        }

        /// <summary>
        /// These names are private, so only this class addresses the three child properties by
        /// name.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            internal static readonly PropertyName Left = CreatePropertyName("Left");

            internal static readonly PropertyName Center = CreatePropertyName("Center");

            internal static readonly PropertyName Right = CreatePropertyName("Right");

            protected PrivatePropertyNames()
            {
            }
        }
    }
}
