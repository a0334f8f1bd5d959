/*
 * Holds per-node style overrides as a document node. It keeps a string of class names and a style
 * sheet text, both undoable and serialized, plus a parsed style sheet computed at run time. The
 * parsed sheet is derived from StyleSheetText through a property trigger, so callers set the text
 * and read StyleSheet without parsing it themselves. Both constructors must set up that runtime
 * property, because only the two undoable properties are persisted. EnumerateClasses splits the
 * class string on whitespace and strips characters other than ASCII letters and hyphens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// An object containing local style overrides.
    /// </summary>
    [Serializable]
    [PersistenceVersion(17, 0)]
    internal sealed class StyleOverrides : DocumentNode
    {
        private readonly UndoableProperty<string> classes;
        private readonly RuntimeProperty<StyleSheet> styleSheet;
        private readonly UndoableProperty<string> styleSheetText;

        internal StyleOverrides()
        {
            // Classes starts as null and the sheet text as empty, so a new instance enumerates no
            // classes.
            CreateProperty(PropertyNames.Classes, out this.classes, null);
            CreateProperty(PropertyNames.StyleSheetText, out this.styleSheetText, string.Empty);

            InitRuntimeProperties(out this.styleSheet);
        }

        private StyleOverrides(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads back exactly the two properties that GetObjectData writes; the parsed sheet is
            // not stored and is rebuilt by InitRuntimeProperties.
            DeserializeProperty(info, context, PropertyNames.Classes, out this.classes);
            DeserializeProperty(info, context, PropertyNames.StyleSheetText, out this.styleSheetText);

            InitRuntimeProperties(out this.styleSheet);
        }

        public string Classes
        {
            get { return classes.Value; }
            set { classes.Value = value; }
        }

        public StyleSheet StyleSheet
        {
            get { return styleSheet.Value; }
        }

        public string StyleSheetText
        {
            get { return styleSheetText.Value; }
            set { styleSheetText.Value = value; }
        }

        /// <summary>
        /// Enumerates the set of CSS classes in <see cref="Classes"/>.
        /// </summary>
        public IEnumerable<string> EnumerateClasses()
        {
            string theClasses = this.Classes;
            if (string.IsNullOrEmpty(theClasses))
            {
                yield break;
            }

            // Only ASCII letters and hyphens survive; digits, underscores and non-ASCII letters
            // are removed.
            Func<char, bool> isAllowedChar = delegate(char c)
            {
                return ('a' <= c && c <= 'z')
                       || ('A' <= c && c <= 'Z')
                       || c == '-';
            };

            // Splits on space, tab, newline and carriage return, and drops empty pieces so that
            // runs of whitespace produce no blank entries.
            string[] parts = theClasses.Split(" \t\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach (string part in parts)
            {
                // Filtering can leave an empty string, and it is still returned; for example,
                // "a1-b" becomes "a-b" and "123" becomes "".
                string result = new string(part.Where(isAllowedChar).ToArray());
                yield return result;
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.classes);
            SerializeProperty(info, context, this.styleSheetText);
        }

        /// <summary>
        /// Parses the node's current StyleSheetText into the StyleSheet value.
        /// </summary>
        private static readonly StatelessPropertyComputer<StyleSheet> StyleSheetCompute = ComputeStyleSheet;
        private static StyleSheet ComputeStyleSheet(DocumentNode node)
        {
            string styleSheetText = ((StyleOverrides)node).StyleSheetText;
            return StyleSheet.Parse(styleSheetText);
        }

        private static readonly StatelessDependencyDeclarer StyleSheetTrigger = GetStyleSheetTrigger;
        /// <summary>
        /// Declares StyleSheetText as the only dependency, so changes to that text are what lead to
        /// a new parse.
        /// </summary>
        private static Trigger GetStyleSheetTrigger(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(node, PropertyNames.StyleSheetText);
        }

        /// <summary>
        /// Used by both constructors so that the runtime property is wired the same way for new and
        /// deserialized instances.
        /// </summary>
        private void InitRuntimeProperties(out RuntimeProperty<StyleSheet> thisStyleSheet)
        {
            CreateRuntimeProperty(PropertyNames.StyleSheet, out thisStyleSheet, StyleSheetTrigger, StyleSheetCompute);
        }

        #region Property name definitions

        /// <summary>
        /// Name keys used to create, serialize and trigger the properties above.
        /// </summary>
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {

            }

            #region Undoable properties

            /// <summary>
            /// The classes.
            /// </summary>
            public static readonly PropertyName Classes = CreatePropertyName("Classes");

            #endregion

            #region Runtime properties

            /// <summary>
            /// The style sheet.
            /// </summary>
            public static readonly PropertyName StyleSheet = CreatePropertyName("StyleSheet");

            /// <summary>
            /// The style sheet text.
            /// </summary>
            public static readonly PropertyName StyleSheetText = CreatePropertyName("StyleSheetText");

            #endregion
        }
        #endregion
    }
}
