using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Tools {
	using System;

	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// A tool group is used to construct a hierarchal tool menu system in combination with <see cref="ToolMenuItem"/>.
	/// </summary>
	internal sealed class ToolGroup : MenuItem, IComparable<ToolGroup> {
        #region Private Fields

        /// <summary>
        /// Subgroups are keyed by id, so each id appears at most once under a given parent.
        /// </summary>
        private readonly IDictionary<String, ToolGroup> subgroups = new Dictionary<String, ToolGroup>();

        private readonly IList<ToolMenuItem> subitems = new List<ToolMenuItem>();

        private readonly string id;

		private ToolGroup parentGroup;

        #endregion

        #region Public Properties

        internal ICollection<ToolGroup> Subgroups {
			get {
				// Sorting happens on a copy on every read, so the dictionary order never leaks to
				// callers.
				var tempList = new List<ToolGroup>(this.subgroups.Values);
				tempList.Sort();
				return new ReadOnlyCollection<ToolGroup>(tempList);
			}
		}

		[DoNotUseOutsideAssembly]
		internal ICollection<ToolMenuItem> Subitems => new ReadOnlyCollection<ToolMenuItem>(this.subitems);

		/// <summary>
		/// Groups and items are merged into one list and sorted together by priority, then by text.
		/// </summary>
		internal ICollection<MenuItem> Children {
			get {
				List<MenuItem> children = new List<MenuItem>();
				foreach(var group in this.subgroups.Values) {
					children.Add(group);
				}
				foreach(var item in this.subitems) {
					children.Add(item);
				}
				children.Sort();
				return children;
			}
		}

		/// <summary>
		/// Gets the relative Uri of this <see cref="ToolGroup"/>.
		/// </summary>
		internal string RelativeUri {
			get {
				// If this is the root, the relative Uri is defined as "/"
				if (this.parentGroup != null) {
					// Builds the path recursively from the root. With ids "a" and "b" it gives
					// "/a/b/".
					var builder = new StringBuilder(this.parentGroup.RelativeUri);
					builder.Append(this.id);
					builder.Append('/');
					return builder.ToString();
				}

				return "/";
			}
		}

		/// <summary>
		/// Gets the id of the <see cref="ToolGroup"/>.
		/// </summary>
		public String Id => this.id;
		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolGroup"/> class.
		/// </summary>
		/// <param name="id">The id of this tool group.</param>
		/// <param name="text">The text of this tool group.</param>
		/// <param name="priority">The priority of this tool group.</param>
		[DoNotUseOutsideAssembly]
		public ToolGroup(String id, String text, UInt16 priority)
			: base(text, null, null, priority) {
			Robustness.ValidateArgumentNotNullOrEmptyString("id", id);
			Robustness.ValidateArgumentNotNullOrEmptyString("text", text);

			this.id = id;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ToolGroup"/> class.
		/// </summary>
		/// <param name="id">The id of this tool group.</param>
		/// <param name="text">The text of this tool group.</param>
		/// <param name="image">The image associated with this tool.</param>
		/// <param name="priority">The priority of this tool group.</param>
		public ToolGroup(String id, String text, SfImage image, UInt16 priority)
			: base(text, null, image, priority) {
			Robustness.ValidateArgumentNotNullOrEmptyString("id", id);
			Robustness.ValidateArgumentNotNullOrEmptyString("text", text);
			Robustness.ValidateArgumentNotNull("image", image);

			this.id = id;
		}

		/// <summary>
		/// Private constructor, use CreateRootGroup to instantiate the root group.
		/// </summary>
		private ToolGroup()
			: base(null, null, null, UInt16.MaxValue) {
			this.id = "root";
		}

		private ToolGroup(ToolGroup clone)
			: base(clone) {
			this.id = clone.id;
			// Children are deep-cloned and re-parented onto the copy, so the source tree is left
			// unchanged.
			foreach (var group in clone.subgroups.Values) {
				AddSubgroup(group.Clone());
			}
			foreach (var item in clone.subitems) {
				AddSubitem(item.Clone());
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Creates the root <see cref="ToolGroup"/>.
		/// </summary>
		/// <returns>The created <see cref="ToolGroup"/>.</returns>
		public static ToolGroup CreateRootGroup() => new ToolGroup();

		/// <summary>
		/// Adds a subgroup to this <see cref="ToolGroup"/>.
		/// </summary>
		/// <param name="subgroup">The subgroup to add.</param>
		public void AddSubgroup(ToolGroup subgroup) {
			if (null == subgroup) {
				return;
			}
			// A group can have only one parent, so it is detached from its old parent before being
			// added here.
			if (null != subgroup.parentGroup) {
				subgroup.parentGroup.RemoveSubgroup(subgroup);
			}

			if(!this.subgroups.ContainsKey(subgroup.Id)) {
				this.subgroups.Add(subgroup.Id, subgroup);
				subgroup.parentGroup = this;
			} else {
				var existing = this.subgroups[subgroup.Id];
				foreach(var g in subgroup.Subgroups) {
					existing.AddSubgroup(g.Clone());
				}
				foreach(var i in subgroup.Subitems) {
					existing.AddSubitem(i.Clone());
				}
			}
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		/// <filterpriority>2</filterpriority>
		public override bool Equals(object obj) => this.Equals(obj as ToolGroup);

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="other">The object to compare with the current object. </param>
		/// <filterpriority>2</filterpriority>
		public bool Equals(ToolGroup other) {
			// Equality compares priority, id and text with current-culture string comparison,
			// while the hash is built from an ordinal string hash.
			if (null == other) {
				return false;
			}
			return (0 == this.Priority.CompareTo(other.Priority)) &&
				   (0 == String.Compare(this.id, other.id, StringComparison.CurrentCulture)) &&
				   (0 == String.Compare(this.Text, other.Text, StringComparison.CurrentCulture));
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode() => (Priority.ToString() + Id + Text).GetHashCodeOrdinal();

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override string ToString()
			=> Localization.FormatInvariant("Id={0}, Text={1}", this.id, this.Text);

		/// <summary>
		/// Creates a copy of the tool group.
		/// </summary>
		/// <returns>The new instance of the tool group.</returns>
		[DoNotUseOutsideAssembly]
		internal ToolGroup Clone()
			=> new ToolGroup(this);
			
		#endregion
		#region Internal Methods

		[DoNotUseOutsideAssembly]
		internal Boolean TryGetDescendant(String id, out ToolGroup descendant) {
			Robustness.ValidateArgumentNotNull("id", id);

			// Searches depth-first: direct children are checked first, then each subtree in
			// dictionary order. The first match wins.
			if(this.subgroups.TryGetValue(id, out descendant)) {
				return true;
			}
			foreach (var group in this.subgroups.Values) {
				if(group.TryGetDescendant(id, out descendant)) {
					return true;
				}
			}

			descendant = null;
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal void AddSubitem(ToolMenuItem subitem) {
			Robustness.ValidateArgumentNotNull("subitem", subitem);

			// An item that is already present is not added twice, but its parent is still set to
			// this group.
			if (!this.subitems.Contains(subitem)) {
				this.subitems.Add(subitem);
			}
			subitem.ParentGroup = this;
		}

		private void RemoveSubgroup(ToolGroup subgroup) {
			this.subgroups.Remove(subgroup.id);
			subgroup.parentGroup = null;
		}

		#endregion
#region IComparable<T> Members

		public Int32 CompareTo(ToolGroup other) {
			if (null == other) {
				return 1;
			}
			// Reference equality short-circuits before the value-based Equals check.
			if (this == other) {
				return 0;
			}
			if (this.Equals(other)) {
				return 0;
			}
			var result = this.Priority.CompareTo(other.Priority);
			if (0 != result) {
				return result;
			}
			// Groups with equal priority are ordered by id using ordinal comparison before the
			// base text comparison is used.
			result = this.id.CompareToOrdinal(other.id);
			if (0 != result) {
				return result;
			}

			return base.CompareToCore(other);
		}
		#endregion
#region Overrides of ToolMenuItemBase

		/// <summary>
		/// Group-to-group comparisons use the id-aware ordering. Mixed comparisons fall back to
		/// MenuItem ordering.
		/// </summary>
		protected override Int32 CompareToCore(MenuItem other) {
			var group = other as ToolGroup;
			if (null != group) {
				return CompareTo(group);
			}

			return base.CompareToCore(other);
		}
#endregion
	}
}
