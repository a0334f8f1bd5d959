using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Data.DataProperties;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Settings for e.g. configuring or enabling undo redo.
	/// </summary>
	[ApiVersion("2.1.0")]
	public sealed class DocumentOpenSettings
	{
		ConfigurationBlock configurationBlock;
		string configurationBlockText;
		ConfigurationParameterCollection runtimeParameters;
        private bool autoConfigure;
		bool enableUndoRedo;
		private bool serializeUsingWorkerThread;
		private bool autoCreateFilters;
        /// <summary>
        /// Guid.Empty means no bookmark was requested; HasBookmarkId depends on this.
        /// </summary>
        private Guid bookmarkId = Guid.Empty;

        /// <summary>Constructs the document open settings with default values.</summary>
		[ApiVersion("2.1.0")]
		public DocumentOpenSettings() {
			this.configurationBlock = null;
			this.configurationBlockText = string.Empty;
			this.runtimeParameters = null;
			this.enableUndoRedo = true;
			this.autoConfigure = false;
			// The properties are set after the fields so every default is in place before any link
			// overrides it.
			AutoCreateFilters = true;
			SerializeUsingWorkerThread = true;
			ShowInMru = true;
		}

		/// <summary>
		/// An invalid link leaves every default value unchanged.
		/// </summary>
		internal DocumentOpenSettings(MelbeNoLink link) : this() {
			if (!link.IsValid) {
				return;
			}
			// A bookmark takes precedence, so a configuration block in the same link is ignored.
			if (link.HasBookmark)
			{
				bookmarkId = link.BookmarkId;
			} else if (link.HasConfigurationBlock) {
				ConfigurationBlockText = link.ConfigurationBlock;
			}
		}

		/// <summary>
		/// The configuration block to be used. Document properties given as parameters to the configuration block. Values that are not given are retrieved from the document's configuration block
		/// </summary>
		public string ConfigurationBlockText {
			[ApiVersion("2.1.0")]
			get {
				return this.configurationBlockText;
			}
			[ApiVersion("2.1.0")]
			set {
				// Null and empty are both stored as an empty string with no parsed block, so the
				// getter never returns null.
				if (string.IsNullOrEmpty(value)) {
					this.configurationBlock = null;
					this.configurationBlockText = string.Empty;
				}
				else {
					// The text is parsed before it is stored, so invalid text throws and leaves
					// the previous value in place.
					this.configurationBlock = new ConfigurationBlock(value);
					this.configurationBlockText = value;
				}
			}
		}

        ///<summary>Whether to load and apply the default configuration block (if one exists). If false then the relevant properties are loaded from the document header.</summary>
        public bool AutoConfigure {
			[ApiVersion("2.1.0")]
			get {
				return this.autoConfigure;
			}
			[ApiVersion("2.1.0")]
			set {
				this.autoConfigure = value;
			}
		}

        /// <summary>Whether to enable undo/redo for this document.</summary>
		public bool EnableUndoRedo {
			[ApiVersion("2.1.0")]
			get {
				return this.enableUndoRedo;
			}
            [ApiVersion("2.1.0")]
			set {
				this.enableUndoRedo = value;
			}
		}

        internal bool SerializeUsingWorkerThread {
            get {
                return serializeUsingWorkerThread;
            }
            set {
				serializeUsingWorkerThread = value;
			}
        }
		/// <summary>
		/// Whether to automatically create filters for all visualizations in the document.
		/// </summary>
		public bool AutoCreateFilters {
			[ApiVersion("10.1.0")]
			get { return autoCreateFilters; }
            [ApiVersion("10.1.0")]
			set { autoCreateFilters = value; }
		}

		internal bool ShowInMru { get; set; }

		[DoNotUseOutsideAssembly]
		internal ConfigurationBlock ConfigurationBlock {
			get {
				return this.configurationBlock;
			}
		}

		internal ConfigurationParameterCollection RuntimeParameters {
			get {
				return this.runtimeParameters;
			}
			set {
				this.runtimeParameters = value;
			}
		}

        /// <summary>
        /// True only when a non-empty bookmark id has been set, whether by a link or through the
        /// setter.
        /// </summary>
        internal bool HasBookmarkId => Guid.Empty != bookmarkId;

        internal Guid BookmarkId {
            get {
                return bookmarkId;
            }
            set {
                bookmarkId = value;
            }
		}
	}
}
