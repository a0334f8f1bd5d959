using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Bookmarks
{
	/// <summary>
	/// Represents a bookmark folder in the <see cref="BookmarkDocument"/>
	/// </summary>
	[Serializable]
    [PersistenceVersion(2, 0)]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
    internal sealed class BookmarkFolderNode : BookmarkNode
    {
        #region Property names

        /// <summary>
        /// Defines the property names for <see cref="BookmarkFolderNode"/>.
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
        }
        #endregion Property names

        #region PrivatePropertyNames

        /// <summary>
        /// Defines the private property names for the <see cref="BookmarkFolderNode"/> class.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the PrivatePropertyNames class.
            /// </summary>
            protected PrivatePropertyNames()
                : base()
            {
            }
            #endregion Constructors

            /// <summary>
            /// Defines the PrivatePropertyName object for the BookmarkFolderNode.Contents property.
            /// </summary>
            public static readonly PropertyName Contents = CreatePropertyName("ChildNodes");
        }
        #endregion PrivatePropertyNames

        #region Data Members
        private readonly BookmarkNodeCollection contents;
        private readonly UndoableProperty<string> displayName;
        /// <summary>
        /// Computed at runtime from the children and never serialized. It is rebuilt by
        /// InitRuntimeProperties in both constructors.
        /// </summary>
        [NonSerialized]
        private readonly RuntimeProperty<bool> isBroken;
        #endregion Data Members

        #region Static Methods

        /// <summary>
        /// Declares what the folder's IsBroken value depends on, so it is recomputed only when one
        /// of these triggers fires.
        /// </summary>
        private static Trigger IsBrokenTrigger_(DocumentNode node)
        {
            BookmarkFolderNode fNode = (BookmarkFolderNode)node;
            // Two triggers are needed: one fires when items are added to or removed from the
            // folder, the other when IsBroken changes on any node deeper in the subtree. Without
            // the second, a folder would not notice a grandchild becoming broken.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(fNode.contents, BookmarkNodeCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(fNode.contents,typeof(BookmarkNode), PropertyNames.IsBroken));
        }

        private static readonly StatelessDependencyDeclarer IsBrokenTrigger =
           new StatelessDependencyDeclarer(BookmarkFolderNode.IsBrokenTrigger_);

        /// <summary>
        /// A folder is broken as soon as any direct child is broken. Child folders apply the same
        /// rule, so a broken entry at any depth marks every folder above it. An empty folder is
        /// never broken.
        /// </summary>
        private static readonly StatelessPropertyComputer<bool> IsBrokenCompute =
            new StatelessPropertyComputer<bool>((documentNode) =>
                {
                    // Only direct children are visited here, because each child folder's own
                    // IsBroken already covers its subtree.
                    foreach (BookmarkNode node in ((BookmarkFolderNode)documentNode).Contents)
                    {
                        if (node.IsBroken)
                            return true;
                    }

                    return false;
                });

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether this <see cref="BookmarkFolderNode"/> is broken.
        /// </summary>
        /// <value>
        /// True if the node is broken; false otherwise. 
        /// Use the <seealso cref="DisplayName"/> property to specify why the node is broken.
        /// </value>
        /// <remarks>
        ///  A folder is defined as broken if at least one of it's children is broken.
        /// </remarks>
        public override Boolean IsBroken
        {
            get
            {
                return isBroken.Value;
            }
        }
       
        /// <summary>
        /// Gets or sets the display name of the <see cref="BookmarkFolderNode"/>.
        /// </summary>
        public override String DisplayName
        {
            get
            {
                return displayName.Value;
            }
            set
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("DisplayName", value);
                // The uniqueness check runs only when the name actually changes, so setting the
                // current name again does not fail against the node itself. The comparison here is
                // culture-sensitive and case-sensitive, but IsUniqueNodeName matches ignoring
                // case. Changing only the case of a name therefore finds this node itself and
                // throws.
                if (String.Compare(value, displayName.Value, StringComparison.CurrentCulture) != 0)
                {
                    // Needs the node to sit under a BookmarkManager, because names must be unique
                    // across the whole tree, not just within this folder.
                    BookmarkManager manager = base.Context.GetAncestor<BookmarkManager>();
                    if (!manager.IsUniqueNodeName(value))
                    {
                        throw new ArgumentException(Localization.FormatInvariant("The given name '{0}' is not unique.", value));
                    }
                    displayName.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets the contents nodes of the <see cref="BookmarkFolderNode"/>.
        /// </summary>
        public BookmarkNodeCollection Contents
        {
            get { return contents; }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkFolderNode"/> class.
        /// </summary>
        /// <param name="displayName">Display name for the node.</param>
        [DoNotUseOutsideAssembly]
        internal BookmarkFolderNode(String displayName)
        {
            // The display name is undoable, so renames take part in undo and redo.
            base.CreateProperty( PropertyNames.DisplayName, out this.displayName, displayName );

            // Read-only so the collection instance is never replaced. Only its items change,
            // through AddMember and the manager.
            base.CreateReadOnlyProperty(PrivatePropertyNames.Contents,
                new BookmarkNodeCollection(), out contents);

            // Must come after contents is created, because the trigger declarer reads
            // fNode.contents.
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

        #region Methods

        /// <summary>
        /// Bypasses the name and attachment checks. Callers in BookmarkManager validate uniqueness
        /// before calling this.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void AddMember(BookmarkNode node)
        {
            contents.InternalAdd(node);
        }
        #endregion Methods

        #region Serialization Members

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkFolderNode"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        internal BookmarkFolderNode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Runtime properties are not serialized, so isBroken has to be recreated after the
            // persisted properties are read back.
            base.DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Contents, out contents);
            base.DeserializeProperty(info, context, PropertyNames.DisplayName, out displayName);

            InitRuntimeProperties(out isBroken);
        }

        /// <summary>
        /// Returns the serialization data for this <see cref="BookmarkFolderNode"/>.
        /// </summary>
        /// <param name="info">Serialization info.</param>
        /// <param name="context">Streaming context.</param>
        override protected void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Uses the same property name as the constructor, so this data must stay in step with
            // the deserializing constructor.
            base.SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Contents, contents);
            base.SerializeProperty(info, context, displayName);
        }
        #endregion Serialization Members

    }
}
