using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Bookmarks
{
    /// <summary>
    /// Represents a member node of a bookmark tree structure.
    /// </summary>
    [Serializable]
    [PersistenceVersion(2, 0)]
    internal sealed class BookmarkMemberNode : BookmarkNode
    {
        #region Property names

        /// <summary>
        /// Defines the property names for <see cref="BookmarkMemberNode"/>.
        /// </summary>
        public new abstract class PropertyNames : BookmarkNode.PropertyNames
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the PropertyNames class.
            /// </summary>
            protected PropertyNames()
                : base()
            {
            }
            #endregion Constructors

            /// <summary>
            /// Defines the PropertyName object for the BookmarkMemberNode.BookmarkReference property.
            /// </summary>
            public static PropertyName BookmarkReference = CreatePropertyName("Bookmark");
        }
        #endregion Property names

        #region Data Members
        private readonly UndoableCrossReferenceProperty<Bookmark> bookmark;
        /// <summary>
        /// Runtime only and never serialized. It is recreated in both constructors.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;
        #endregion Data Members

        #region Properties
        /// <summary>
        /// Gets the referring <see cref="Bookmark"/> in the <see cref="BookmarkDocument"/>.
        /// </summary>
        public Bookmark BookmarkReference
        {
            get { return bookmark.Value; }
        }
		
        /// <summary>
        /// Gets or sets the display name of the <see cref="BookmarkMemberNode"/>.
        /// </summary>
        public override String DisplayName
        {
            get
            {
                // Member nodes have no name of their own. The name lives on the bookmark, so a
                // node with no bookmark has a null name.
                if (BookmarkReference != null)
                    return BookmarkReference.DisplayName;
                return null;
            }
            set
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("DisplayName", value);
                // A node with no bookmark silently ignores a rename. As with folders, changing
                // only the case of a name throws, because the uniqueness check ignores case.
                if (BookmarkReference != null && String.Compare(BookmarkReference.DisplayName, value, StringComparison.CurrentCulture) != 0)
                {
                    BookmarkManager manager = base.Context.GetAncestor<BookmarkManager>();
                    if (!manager.IsUniqueNodeName(value))
                    {
                        throw new ArgumentException(Localization.FormatInvariant("The given name '{0}' is not unique.", value));
                    }
                    BookmarkReference.DisplayName = value;
                }
            }
        }

		/// <summary>
		/// Gets a value indicating whether this <see cref="BookmarkMemberNode"/> is broken.
		/// </summary>
		/// <value>
		/// True if the node is broken; false otherwise. 
		/// Use the <seealso cref="DisplayName" /> property to specify why the node is broken.
		/// </value>
		/// <remarks>
		/// A member node is defined as broken if the referenced <see cref="BookmarkReference" /> is broken.
		/// </remarks>
		public override bool IsBroken
        {
            get
            {
                return isBroken.Value;
            }
        }

        static readonly StatelessPropertyComputer<bool>
            IsBrokenCompute = new StatelessPropertyComputer<bool>(
            (node) =>
                {
                    BookmarkMemberNode memberNode = (BookmarkMemberNode)node;
                    // A member node with no bookmark behind it counts as broken.
                    return (memberNode.BookmarkReference == null || memberNode.BookmarkReference.IsBroken);
                });

         static readonly StatelessDependencyDeclarer IsBrokenTrigger =
            new StatelessDependencyDeclarer(
                delegate(DocumentNode node)
                {
                    // A mutable trigger: when BookmarkReference is pointed at another bookmark,
                    // the watch moves to the IsBroken property of the new bookmark.
                    return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.BookmarkReference, IsBrokenBookmarkReferenceTrigger);
                 });

         static readonly ReferenceTriggerDeclarer<Bookmark> IsBrokenBookmarkReferenceTrigger =
                 new ReferenceTriggerDeclarer<Bookmark>(delegate(Bookmark referencedBookmark)
                {
                    return Trigger.CreatePropertyTrigger(referencedBookmark, Bookmark.PropertyNames.IsBroken);
                });
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkMemberNode"/> class.
        /// </summary>
        /// <param name="bookmark">A Member <seealso cref="Bookmark"/>.</param>
        [DoNotUseOutsideAssembly]
        internal BookmarkMemberNode(Bookmark bookmark)
        {
            base.CreateProperty( PropertyNames.BookmarkReference, out this.bookmark, bookmark );
            // Must run after the bookmark property exists, since the trigger watches
            // BookmarkReference.
            InitRuntimeProperties(out isBroken);
        }

        private void InitRuntimeProperties(out RuntimeProperty<bool> isBroken)
        {
            base.CreateRuntimeProperty<bool>(BookmarkNode.PropertyNames.IsBroken,
                out isBroken,
                IsBrokenTrigger,
                IsBrokenCompute);
        }
        #endregion Constructors
   
        #region Serialization Members

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkMemberNode"/> class.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        internal BookmarkMemberNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            base.DeserializeProperty<Bookmark>(info, context, PropertyNames.BookmarkReference, out bookmark);
            InitRuntimeProperties(out isBroken);
        }

        /// <summary>
        /// Returns the serialization data for this <see cref="BookmarkMemberNode"/>.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        override protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            base.SerializeProperty(info, context, bookmark);
        }
        #endregion Serialization Members
    }
}
