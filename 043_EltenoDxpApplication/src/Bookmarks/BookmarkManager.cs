using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;

namespace Elteno.Dxp.Application.Bookmarks
{
    /// <summary>
    /// Manages the bookmarks and bookmark folders of a <see cref="BookmarkDocument"/>.
    /// </summary>
    [Serializable]
    [PersistenceVersion( 2, 0 )]
    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
	internal sealed class BookmarkManager : DocumentNode
	{
        /// <summary>
        /// Defines the property names for the <see cref="BookmarkManager"/>.
        /// </summary>
        new public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BookmarkManager.PropertyNames"/> class.
            /// </summary>
            protected PropertyNames()
                : base()
            {
            }

            /// <summary>
            /// Defines the PropertyName object for the BookmarkManager.SelectedNodeReference property.
            /// </summary>
            internal static readonly PropertyName SelectedNodeReference = CreatePropertyName("SelectedNode");
        }

        #region PrivatePropertyNames

        /// <summary>
        /// Defines the private property names for the <see cref="BookmarkManager"/> class.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BookmarkManager.PrivatePropertyNames"/> class.
            /// </summary>
            protected PrivatePropertyNames()
                : base()
            {
            }

			/// <summary>
			/// Defines the PrivatePropertyName object for the BookmarkManager.Bookmarks property.
			/// </summary>
			public static readonly PropertyName Bookmarks = CreatePropertyName("Bookmarks");

            /// <summary>
            /// Defines the PrivatePropertyName object for the BookmarkManager.RootFolder property.
            /// </summary>
            public static readonly PropertyName RootFolder = CreatePropertyName("RootFolder");
        }
        #endregion PrivatePropertyNames

        #region Data members
        /// <summary>
        /// Flat list of every bookmark. The tree under rootFolder holds member nodes that point
        /// into this list, and deleting an entry updates both.
        /// </summary>
        private readonly BookmarkCollection bookmarks;
        /// <summary>
        /// A cross-reference: it points to a node owned elsewhere in the document, either a tree
        /// node or a bookmark component, and does not own it.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DocumentNode> selectedNode;
        /// <summary>
        /// Unnamed root (empty display name). It is never shown as an entry, cannot be deleted, and
        /// every search starts from its contents rather than from the root itself.
        /// </summary>
        private readonly BookmarkFolderNode rootFolder;
        #endregion Data members

        #region Events

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Whenever the selection changes to null, the first top-level entry is selected. So
            // after a delete, the selection only stays empty when the root folder has no entries.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInCurrentView,
                delegate
            {
                if (SelectedNodeReference == null && RootFolder.Contents.Count > 0)
                {
                    SelectedNodeReference = RootFolder.Contents[0];
                }
            },
                Trigger.CreatePropertyTrigger(this, PropertyNames.SelectedNodeReference));
        }
        #endregion Events

        #region Properties

        /// <summary>
        /// The bookmarks of the <see cref="BookmarkDocument"/>.
        /// </summary>
        public BookmarkCollection Bookmarks
        {
            get { return bookmarks; }
        }

        /// <summary>
        /// Gets the root folder in the bookmark tree.
        /// </summary>
        public BookmarkFolderNode RootFolder
        {
            get { return rootFolder; }
        }

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkManager"/> class.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal BookmarkManager()
        {
            // The bookmarks list is created before the root folder and the selection property.
            base.CreateReadOnlyProperty(PrivatePropertyNames.Bookmarks,
                new BookmarkCollection(),
                out bookmarks);

            base.CreateReadOnlyProperty(PrivatePropertyNames.RootFolder,
                new BookmarkFolderNode(String.Empty), out rootFolder);

            // Nothing is selected at first. The handler and ResolveCompatibility pick the first
            // entry once one exists.
            base.CreateProperty(PropertyNames.SelectedNodeReference,
                out selectedNode,
                null);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates and adds a new bookmark for the current document state.
        /// A new bookmark component will be created for every registered bookmark component factory.
        /// In order for the new bookmark to be useful, at least one bookmark component factory needs to have
        /// been added through the BookmarkComponentRegistry service, prior to calling this method.
        /// </summary>
        /// <param name="name">The name of the new bookmark.</param>
        /// <param name="description">The description of the new bookmark.</param>
        /// <returns>The newly created <see cref="BookmarkMemberNode"/>.</returns>
        public BookmarkMemberNode CaptureBookmark(string name, string description)
        {
            return CaptureBookmark(name, description, base.Context.GetService<BookmarkComponentRegistry>().BookmarkComponentFactories);
        }

        /// <summary>
        /// Creates and adds a new bookmark for the current document state.
        /// A new bookmark component will be created for every registered bookmark component factory.
        /// In order for the new bookmark to be useful, at least one bookmark component factory needs to have
        /// been added through the BookmarkComponentRegistry service, prior to calling this method.
        /// </summary>
        /// <param name="name">The name of the new bookmark.</param>
        /// <param name="description">The description of the new bookmark.</param>
        /// <param name="targetFolder">The target <see cref="BookmarkFolderNode"/>.</param>
        /// <returns>The newly created <see cref="BookmarkMemberNode"/>.</returns>
        public BookmarkMemberNode CaptureBookmark(string name, string description, BookmarkFolderNode targetFolder)
        {
            Robustness.ValidateArgumentNotNull("targetFolder", targetFolder);
            if (!targetFolder.IsAttached)
            {
                throw new InvalidOperationException("Cannot add bookmark to detached folder.");
            }

            BookmarkMemberNode retVal = null;
            // Capture and move form one transaction, so a single undo reverts both. The capture
            // first places the bookmark in the root folder and selects it, then the move relocates
            // it.
            base.Transactions.ExecuteTransaction(delegate()
            {
                retVal = this.CaptureBookmark(name, description); 
                this.MoveToFolder(retVal, targetFolder);
            });
            return retVal;
        }

        /// <summary>
        /// Finds a <see cref="Bookmark"/> given a display name.
        /// </summary>
        /// <param name="name">The display name of the <see cref="Bookmark"/>.</param>
        /// <returns>The <see cref="Bookmark"/> with the given display name, or null if not found.</returns>
        public Bookmark FindBookmark(string name)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            foreach( Bookmark bookmark in this.Bookmarks)
            {
                // The match ignores case, the same rule IsUniqueNodeName uses. Since names are
                // unique ignoring case, at most one bookmark can match.
                if (string.Equals(bookmark.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                    return bookmark;
            }

            return null;
        }
       
        /// <summary>
        /// Finds a <see cref="BookmarkMemberNode"/> containing the given <see cref="Bookmark"/>.
        /// </summary>
        /// <param name="bookmark">The <see cref="Bookmark"/> to find.
        /// Must be attached to a <see cref="BookmarkDocument"/>.</param>
        /// <returns>The <see cref="BookmarkMemberNode"/>, if found; null otherwise.</returns>
        public BookmarkMemberNode FindBookmark(Bookmark bookmark)
        {
            Robustness.ValidateArgumentNotNull("bookmark", bookmark);
            if (!bookmark.IsAttached)
            {
                throw new InvalidOperationException("bookmark is not attached");
            }
            // The member node is found by name, which works because display names are unique
            // across the tree ignoring case.
            return this.FindNodeByName(bookmark.DisplayName, this.rootFolder.Contents) as BookmarkMemberNode;
        }

        /// <summary>
        /// Deletes a <see cref="Bookmark"/> with the given name.
        /// </summary>
        /// <param name="name"></param>
        public void DeleteBookmark(string name)
        {
            // Only null is rejected here. An empty name is rejected by FindBookmark.
            Robustness.ValidateArgumentNotNull("name", name);

            Bookmark bookmark = this.FindBookmark(name);
            if (bookmark == null)
            {
                throw new ArgumentException("No bookmark with the given name was found.");
            }

            this.DeleteBookmark(bookmark);
        }

        /// <summary>
        /// Deletes the given bookmark.
        /// </summary>
        /// <param name="bookmark">The bookmark to delete.</param>
        public void DeleteBookmark(Bookmark bookmark)
        {
            Robustness.ValidateArgumentNotNull("bookmark", bookmark);

            if (!bookmark.IsAttached)
            {
                throw new InvalidOperationException("Cannot delete detached bookmark.");
            }

            // Found by reference rather than by name. If no member node refers to the bookmark,
            // null is passed on and DeleteEntry rejects it.
            BookmarkMemberNode memberNode = this.GetMemberNode(bookmark, this.rootFolder.Contents);
            this.DeleteEntry(memberNode);
        } 
		
        /// <summary>
        /// Deletes a node and its children.
        /// </summary>
        /// <param name="entry">A BookmarkNode to delete.</param> 
        public void DeleteEntry(BookmarkNode entry)
        {
            Robustness.ValidateArgumentNotNull("bookmarkNode", entry);

            if (!entry.IsAttached)
            {
                throw new InvalidOperationException("Cannot delete detached bookmark.");
            }

            // The root folder is not in any collection, so the removal below could not work on it.
            if (entry.Equals(rootFolder))
            {
                throw new InvalidOperationException("Cannot delete root folder.");
            }

            this.bookmarks.Transactions.ExecuteTransaction(delegate()
            {
                // Every bookmark under the entry, at any depth, is removed from the flat list.
                // Otherwise bookmarks would stay in Bookmarks with no node in the tree.
                Set<Bookmark> childrenBookmarks = new Set<Bookmark>();
                this.AddChildrenBookmarks(entry, childrenBookmarks);
                foreach (Bookmark bookmark in childrenBookmarks)
                {
                    this.bookmarks.InternalRemove(bookmark);
                }

                // The selection moves before the removal, while the entry's index is still valid.
                // For example, deleting index 2 of 5 selects the new item at 3. Deleting the last
                // of 5 selects index 3. Deleting the only child selects the parent folder.
                BookmarkNodeCollection nodeCollection = entry.Context.GetAncestor<BookmarkNodeCollection>();
                int index = nodeCollection.IndexOf(entry);

                if (index + 1 < nodeCollection.Count)
                {
                    this.SelectedNodeReference = nodeCollection[index + 1];
                }
                else if (index - 1 >= 0)
                {
                    this.SelectedNodeReference = nodeCollection[index - 1];
                }
                else
                {
                    BookmarkFolderNode parentFolder = entry.Context.GetAncestor<BookmarkFolderNode>();
                    // When the parent is the root, the selection is not set here, so the previous
                    // reference stays until the node is removed.
                    if (parentFolder != this.RootFolder)
                    {
                        this.SelectedNodeReference = parentFolder;
                    }
                }

                nodeCollection.InternalRemoveAt(index);
            });
        }

        /// <summary>
        /// Deletes a <see cref="BookmarkFolderNode"/> in the <see cref="BookmarkDocument"/>.
        /// </summary>
        /// <param name="folder">The <see cref="BookmarkFolderNode"/> to be deleted.</param>
        public void DeleteBookmarkFolder(BookmarkFolderNode folder)
        {
            Robustness.ValidateArgumentNotNull("folder", folder);
            if (!folder.IsAttached)
            {
                throw new InvalidOperationException("Non-attached folders cannot be deleted.");
            }

            // The extra transaction only wraps DeleteEntry, which already runs its own.
            base.Transactions.ExecuteTransaction(delegate()
            {
                this.DeleteEntry(folder);
            });
        }

        /// <summary>
        /// Creates a new <see cref="BookmarkFolderNode"/> in the bookmark tree structure
        /// and adds the new node to the <see cref="RootFolder"/>.
        /// </summary>
        /// <param name="displayName">The display name of the new folder node.</param>
        /// <returns>The new <see cref="BookmarkFolderNode"/>.</returns>
        public BookmarkFolderNode CreateBookmarkFolder(string displayName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            // Uniqueness is checked across the whole tree, not just in the target folder.
            if (!this.IsUniqueNodeName(displayName))
            {
                throw new ArgumentException("displayName must be a unique name "
                    + "in the bookmark tree structure.", "displayName");
            }

            BookmarkFolderNode retVal = null;
            base.Transactions.ExecuteTransaction(delegate()
            {
                retVal = new BookmarkFolderNode(displayName);
                this.rootFolder.AddMember(retVal);
                // Only this overload selects the new folder. The overload with a target folder
                // leaves the selection as it is.
                this.SelectedNodeReference = retVal;
            });
            return retVal;

        }

        /// <summary>
        /// Creates a new <see cref="BookmarkFolderNode"/> in the specified target folder.
        /// </summary>
        /// <param name="displayName">The display name of the new folder node.</param>
        /// <param name="targetFolder">The target <see cref="BookmarkFolderNode"/>.</param>
        /// <returns>The new <see cref="BookmarkFolderNode"/>.</returns>
        public BookmarkFolderNode CreateBookmarkFolder(string displayName, BookmarkFolderNode targetFolder)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            Robustness.ValidateArgumentNotNull("targetFolder", targetFolder);

            if (!this.IsUniqueNodeName(displayName))
            {
                throw new ArgumentException("displayName must be a unique name "
                    + "in the bookmark tree structure.", "displayName");
            }

            // Name uniqueness is checked before attachment, so a duplicate name is reported first
            // even for a detached target.
            if (!targetFolder.IsAttached)
            {
                throw new InvalidOperationException("Cannot add a folder to a detached target folder.");
            }

            BookmarkFolderNode retVal = null;
            base.Transactions.ExecuteTransaction(delegate()
            {
                retVal = new BookmarkFolderNode(displayName);
                targetFolder.AddMember(retVal);
            });
            return retVal;
        }

        /// <summary>
        /// Finds a <see cref="BookmarkFolderNode"/> with the given name.
        /// </summary>
        /// <param name="displayName">Name of the <see cref="BookmarkFolderNode"/>.</param>
        /// <returns>The <see cref="BookmarkFolderNode"/> with the given name.</returns>
        public BookmarkFolderNode FindBookmarkFolder(string displayName)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("displayName", displayName);
            // Returns null if nothing matches or if the match is a bookmark rather than a folder.
            // In that second case the name is still taken.
            return this.FindNodeByName(displayName, this.rootFolder.Contents) as BookmarkFolderNode;
        }

        /// <summary>
        /// Moves a <see cref="BookmarkNode"/> to a specified <see cref="BookmarkFolderNode"/>.
        /// </summary>
        /// <param name="nodeToMove">The <see cref="BookmarkNode"/> to move.</param>
        /// <param name="targetFolder">The <see cref="BookmarkFolderNode"/> to move the <see cref="BookmarkNode"/> to.</param>
        public void MoveToFolder(BookmarkNode nodeToMove, BookmarkFolderNode targetFolder)
        {
            Robustness.ValidateArgumentNotNull("nodeToMove", nodeToMove);

            if (!nodeToMove.IsAttached)
            {
                throw new InvalidOperationException("Cannot move a detached node.");
            }

            Robustness.ValidateArgumentNotNull("targetFolder", targetFolder);
            if (!targetFolder.IsAttached)
            {
                throw new InvalidOperationException("Cannot move a node to a detached folder.");
            }

            BookmarkFolderNode folderToMove = nodeToMove as BookmarkFolderNode;
            // A folder cannot be moved into itself or into any folder inside its subtree.
            if (folderToMove != null && (folderToMove == targetFolder || IsInSubtree(folderToMove, targetFolder)))
            {
                throw new InvalidOperationException("Cannot move node. nodeToMove is a parent of targetFolder.");
            } 

            base.Transactions.ExecuteTransaction(delegate()
            {
                // Removal and re-add run in one transaction, so the move undoes as a single step
                // and the node is never in two collections at once.
                BookmarkNodeCollection lastFolder = nodeToMove.Context.
                    GetAncestor<BookmarkNodeCollection>();
                lastFolder.InternalRemove(nodeToMove);
                targetFolder.AddMember(nodeToMove);
            });
        }

        /// <summary>
        /// Checks if the name is unique within the <seealso cref="RootFolder" />.
        /// </summary>
        /// <param name="name">The name to check.</param>
        /// <returns>True if the name is unique; false otherwise.</returns>
        public Boolean IsUniqueNodeName(string name)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

            // Searches recursively and ignores case, so "Sales" and "sales" clash even when they
            // are in different folders.
            BookmarkNode node = FindNodeByName(name, rootFolder.Contents);
            return node == null;
        }
        #endregion Methods

        #region Internal Constructors and Members
        internal BookmarkCollection AllBookmarks
        {
            get
            {
                return bookmarks;
            }
        }

        internal DocumentNode SelectedNodeReference
        {
            get
            {
                return selectedNode.Value;
            }
            set
            {
                // The comparison is by reference, so assigning the current value again does
                // nothing.
                if ((DocumentNode)selectedNode.Value != value)
                {
                    // An invisible transaction, so selection changes do not create undo steps of
                    // their own.
                    base.Transactions.ExecuteInvisibleTransaction(
                        delegate()
                        {
                            selectedNode.Value = value;
                        });
                }
            }
        }

        /// <summary>
        /// The new bookmark goes into the root folder and becomes selected. Update() runs after the
        /// node is attached to the tree.
        /// </summary>
        internal BookmarkMemberNode CaptureBookmark(string name, string description, IList<BookmarkComponentFactory> bookmarkComponentFactories)
        {
            BookmarkMemberNode retVal = null;
            bookmarks.Transactions.ExecuteTransaction(delegate()
            {
                Bookmark newBookmark = CreateBookmark(name, description, bookmarkComponentFactories);

                retVal = new BookmarkMemberNode(newBookmark);
                rootFolder.AddMember(retVal);
                newBookmark.Update();
                SelectedNodeReference = retVal;
            });

            return retVal;
        }

        /// <summary>
        /// Unlike the overload without a folder, this one leaves the selection unchanged and does
        /// not check targetFolder.
        /// </summary>
        internal BookmarkMemberNode CaptureBookmark(string name, string description, IList<BookmarkComponentFactory> bookmarkComponentFactories, BookmarkFolderNode targetFolder)
        {
            BookmarkMemberNode retVal = null;
            bookmarks.Transactions.ExecuteTransaction(delegate()
            {
                Bookmark newBookmark = CreateBookmark(name, description, bookmarkComponentFactories);

                retVal = new BookmarkMemberNode(newBookmark);
                targetFolder.AddMember(retVal);
                newBookmark.Update();
            });
            return retVal;
        }

        internal void DeleteBookmarkComponent(BookmarkComponent bookmarkComponent)
        {
            Robustness.ValidateArgumentNotNull("bookmarkComponent", bookmarkComponent);
            bookmarks.Transactions.ExecuteTransaction(delegate()
            {
                BookmarkComponentCollection ownerCollection = bookmarkComponent.Context.GetAncestor<BookmarkComponentCollection>();
                Bookmark owner = ownerCollection.Context.GetAncestor<Bookmark>();

                // The same selection rule as DeleteEntry, applied to the sibling components. With
                // a single component the selection is left alone, and the bookmark itself is
                // deleted below.
                int index = ownerCollection.IndexOf(bookmarkComponent);
                if (index + 1 < ownerCollection.Count)
                {
                    SelectedNodeReference = ownerCollection[index + 1];
                }
                else if (index - 1 >= 0)
                {
                    SelectedNodeReference = ownerCollection[index - 1];
                }

                ownerCollection.InternalRemoveAt(index);
                owner.ComponentChanged();
                // A bookmark with no components left is deleted from both the tree and the flat
                // list.
                if (ownerCollection.Count == 0)
                {
                    BookmarkMemberNode ownerNode = GetMemberNode(owner, rootFolder.Contents);
                    DeleteEntry(ownerNode);
                }
            });

        }

        #endregion Internal Constructors and Members

        #region Serialization Members

        /// <summary>
        /// Initializes a new instance of the <see cref="BookmarkManager"/> class.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        internal BookmarkManager(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Properties are read in the same order as GetObjectData writes them.
            base.DeserializeReadOnlyProperty( info, context,
                PrivatePropertyNames.Bookmarks, out bookmarks );
            base.DeserializeReadOnlyProperty( info, context,
                PrivatePropertyNames.RootFolder, out rootFolder );
            base.DeserializeProperty( info, context,
                PropertyNames.SelectedNodeReference, out selectedNode );
        }

        /// <summary>
        /// Selects the first node of the root folder if no node is selected.
        /// </summary>
        /// <param name="compatibilityItems">The compatibility items.</param>
        /// <param name="compatibilityCallbacks">The compatibility callbacks.</param>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            // Repeats the rule of the event handler for documents loaded with no selection.
            if (SelectedNodeReference == null && RootFolder.Contents.Count > 0)
            {
                SelectedNodeReference = RootFolder.Contents[0];
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            base.SerializeReadOnlyProperty(info, context,
                PrivatePropertyNames.Bookmarks, bookmarks);

            base.SerializeReadOnlyProperty(info, context, 
                PrivatePropertyNames.RootFolder, rootFolder);
            
			base.SerializeProperty( info, context, selectedNode );
        }
        #endregion  Serialization Members

        #region Privates

        /// <summary>
        /// Depth-first, in document order: a node is checked before its children, and the first
        /// match wins. Folders and bookmarks share one namespace for names.
        /// </summary>
        private BookmarkNode FindNodeByName(string name, IEnumerable<BookmarkNode> root)
        {
            foreach (BookmarkNode node in root)
            {
                if (string.Equals(node.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return node;
                }

                BookmarkFolderNode folder = node as BookmarkFolderNode;
                if (folder != null)
                {
                    BookmarkNode retVal = this.FindNodeByName(name, folder.Contents);
                    if (retVal != null)
                    {
                        return retVal;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Matches by reference to the bookmark object, not by name. Folders are always recursed
        /// into, never matched themselves.
        /// </summary>
        private BookmarkMemberNode GetMemberNode(Bookmark bookmark, IEnumerable<BookmarkNode> nodes)
        {
            foreach (BookmarkNode node in nodes)
            {
                BookmarkFolderNode folderNode = node as BookmarkFolderNode;
                BookmarkMemberNode memberNode = node as BookmarkMemberNode;

                if (folderNode != null)
                {
                    memberNode = this.GetMemberNode(bookmark, folderNode.Contents);
                    if (memberNode != null)
                    {
                        return memberNode;
                    }
                }
                else if (memberNode != null  && (memberNode.BookmarkReference == bookmark))
                {
                    return memberNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Uses a set, so a bookmark referred to by more than one member node is collected once.
        /// Member nodes with a null reference are skipped.
        /// </summary>
        private void AddChildrenBookmarks(BookmarkNode bookmarkNode, Set<Bookmark> childrenBookmarks)
        {
            BookmarkFolderNode bookmarkFolderNode = bookmarkNode as BookmarkFolderNode;
            if (bookmarkFolderNode != null)
            {
                foreach (BookmarkNode childNode in bookmarkFolderNode.Contents)
                {
                    AddChildrenBookmarks(childNode, childrenBookmarks);
                }
            }
            BookmarkMemberNode bookmarkMemberNode = bookmarkNode as BookmarkMemberNode;
            if (bookmarkMemberNode != null)
            {
                Bookmark bookmark = bookmarkMemberNode.BookmarkReference;
                if (bookmark != null)
                {
                    childrenBookmarks.Add(bookmark);
                }
            }
        }

        private static bool IsInSubtree(BookmarkFolderNode folder, BookmarkNode node)
        {
            foreach (BookmarkNode child in folder.Contents)
            {
                if (child == node)
                {
                    return true;
                }

                BookmarkFolderNode childFolder = child as BookmarkFolderNode;
                if (childFolder != null && IsInSubtree(childFolder, node))
                {
                    return true;
                }
            }

            return false;
        }

        private Bookmark CreateBookmark(string name, string description, IList<BookmarkComponentFactory> bookmarkComponentFactories)
        {
            Robustness.ValidateArgumentNotNull("bookmarkComponentFactories", bookmarkComponentFactories);
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            if (!this.IsUniqueNodeName(name))
            {
                throw new ArgumentException("The given bookmark name must be unique in the bookmark tree structure.", "name");
            }

            // The creator is read outside the transaction.
            string creator = EltenoPrincipal.Current.Identity.Name;
            Bookmark retVal = null;
            bookmarks.Transactions.ExecuteTransaction(delegate()
            {
                retVal = new Bookmark(name, description, creator);
                // One component per factory, in factory order. An empty factory list still
                // produces a bookmark, just with no components.
                foreach (BookmarkComponentFactory factory in bookmarkComponentFactories)
                {
                    BookmarkComponent newComponent = factory.CreateBookmarkComponent();
                    retVal.AllComponents.InternalAdd(newComponent);
                }

                bookmarks.InternalAdd(retVal);
            });

            return retVal;
        }
        #endregion Privates
    }
}
