using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// A crossing of splitters on a page: the point where two horizontal splitter segments (H1 to the
    /// left, H2 to the right) and two vertical splitter segments (V1 above, V2 below) meet. H1 and V1
    /// refer to the cross on their side two, H2 and V2 on their side one.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal class CrossModel : DocumentNode
    {
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            internal static readonly PropertyName H1 = DocumentNode.PropertyNames.CreatePropertyName("H1");

            internal static readonly PropertyName H2 = DocumentNode.PropertyNames.CreatePropertyName("H2");

            internal static readonly PropertyName V1 = DocumentNode.PropertyNames.CreatePropertyName("V1");

            internal static readonly PropertyName V2 = DocumentNode.PropertyNames.CreatePropertyName("V2");
        }

        private readonly UndoableCrossReferenceProperty<SplitterModel> h1;
        private readonly UndoableCrossReferenceProperty<SplitterModel> h2;
        private readonly UndoableCrossReferenceProperty<SplitterModel> v1;
        private readonly UndoableCrossReferenceProperty<SplitterModel> v2;

        /// <summary>
        ///     Constructor. The cross is empty until <see cref="Init"/> is called.
        /// </summary>
        internal CrossModel()
        {
            CreateProperty(PropertyNames.H1, out h1, null);
            CreateProperty(PropertyNames.H2, out h2, null);
            CreateProperty(PropertyNames.V1, out v1, null);
            CreateProperty(PropertyNames.V2, out v2, null);
        }

        /// <summary>
        ///     Gets the horizontal splitter to the left of the cross.
        /// </summary>
        internal SplitterModel H1
        {
            get => h1.Value;
            private set => h1.Value = value;
        }

        /// <summary>
        ///     Gets the horizontal splitter to the right of the cross.
        /// </summary>
        internal SplitterModel H2
        {
            get => h2.Value;
            private set => h2.Value = value;
        }

        /// <summary>
        ///     Gets the vertical splitter above the cross.
        /// </summary>
        internal SplitterModel V1
        {
            get => v1.Value;
            private set => v1.Value = value;
        }

        /// <summary>
        ///     Gets the vertical splitter below the cross.
        /// </summary>
        internal SplitterModel V2
        {
            get => v2.Value;
            private set => v2.Value = value;
        }

        /// <summary>
        ///     Connects the four splitters that meet at this cross, given in any order: the horizontal
        ///     ones are ordered from left to right, the vertical ones from top to bottom, and each
        ///     splitter gets a reference back to the cross on the side facing it.
        /// </summary>
        internal void Init(SplitterModel s1, SplitterModel s2, SplitterModel s3, SplitterModel s4)
        {
            var horizontal = new List<SplitterModel>();
            var vertical = new List<SplitterModel>();
            foreach (SplitterModel splitter in new[] { s1, s2, s3, s4 })
            {
                (splitter.Horizontal ? horizontal : vertical).Add(splitter);
            }

            if (horizontal.Count != 2 || vertical.Count != 2)
            {
                throw new ArgumentException("A cross joins two horizontal and two vertical splitters.");
            }

            horizontal.Sort((a, b) => a.RelativeLeft.CompareTo(b.RelativeLeft));
            vertical.Sort((a, b) => a.RelativeTop.CompareTo(b.RelativeTop));

            H1 = horizontal[0];
            H2 = horizontal[1];
            V1 = vertical[0];
            V2 = vertical[1];
            H1.CrossTwo = this;
            H2.CrossOne = this;
            V1.CrossTwo = this;
            V2.CrossOne = this;
        }

        /// <summary>
        ///     Replaces the reference to <paramref name="presentSplitter"/> with <paramref name="newSplitter"/>,
        ///     which takes over the side of the present splitter that refers to this cross.
        /// </summary>
        internal void Replace(SplitterModel presentSplitter, SplitterModel newSplitter)
        {
            if (H1 == presentSplitter)
            {
                H1 = newSplitter;
            }
            else if (H2 == presentSplitter)
            {
                H2 = newSplitter;
            }
            else if (V1 == presentSplitter)
            {
                V1 = newSplitter;
            }
            else if (V2 == presentSplitter)
            {
                V2 = newSplitter;
            }
            else
            {
                return;
            }

            if (presentSplitter.CrossOne == this)
            {
                presentSplitter.CrossOne = null;
                newSplitter.CrossOne = this;
            }

            if (presentSplitter.CrossTwo == this)
            {
                presentSplitter.CrossTwo = null;
                newSplitter.CrossTwo = this;
            }
        }

        /// <summary>
        ///     Drops the reference to the splitter from this cross. The splitter's own reference is
        ///     cleared by the splitter.
        /// </summary>
        internal void Remove(SplitterModel splitter)
        {
            if (H1 == splitter)
            {
                H1 = null;
            }

            if (H2 == splitter)
            {
                H2 = null;
            }

            if (V1 == splitter)
            {
                V1 = null;
            }

            if (V2 == splitter)
            {
                V2 = null;
            }
        }

        /// <summary>
        ///     Gets the first splitter across the given one at this cross: the upper vertical splitter
        ///     for a horizontal splitter, the left horizontal splitter for a vertical one.
        /// </summary>
        internal SplitterModel GetFirstPart(SplitterModel splitter)
        {
            return splitter.Horizontal ? V1 : H1;
        }

        /// <summary>
        ///     Gets the second splitter across the given one at this cross: the lower vertical splitter
        ///     for a horizontal splitter, the right horizontal splitter for a vertical one.
        /// </summary>
        internal SplitterModel GetSecondPart(SplitterModel splitter)
        {
            return splitter.Horizontal ? V2 : H2;
        }

        /// <summary>
        ///     Gets the splitter that continues the given one on the other side of this cross, or null
        ///     when the splitter is not part of the cross.
        /// </summary>
        internal SplitterModel GetOppositePart(SplitterModel splitter)
        {
            if (splitter == H1)
            {
                return H2;
            }

            if (splitter == H2)
            {
                return H1;
            }

            if (splitter == V1)
            {
                return V2;
            }

            if (splitter == V2)
            {
                return V1;
            }

            return null;
        }

        /// <summary>
        ///     Drops the references to all splitters from this cross.
        /// </summary>
        internal void Release()
        {
            H1 = null;
            H2 = null;
            V1 = null;
            V2 = null;
        }

        #region Serialization

        /// <summary>
        ///     Deserialization constructor.
        /// </summary>
        protected CrossModel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.H1, out h1);
            DeserializeProperty(info, context, PropertyNames.H2, out h2);
            DeserializeProperty(info, context, PropertyNames.V1, out v1);
            DeserializeProperty(info, context, PropertyNames.V2, out v2);
        }

        /// <summary>
        ///     Serializes this cross.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, h1);
            SerializeProperty(info, context, h2);
            SerializeProperty(info, context, v1);
            SerializeProperty(info, context, v2);
        }

        #endregion
    }
}
