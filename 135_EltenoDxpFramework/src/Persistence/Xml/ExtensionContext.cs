/*
 * Validates that document nodes of one extension type are referenced only through acceptable
 * declared types, during a pass that may meet references before it learns what the referenced node
 * is. Nodes are reported as extensions or non-extensions, and references as they are found. A
 * reference to a known extension is checked at once, one to a known non-extension is ignored, and
 * one to an unknown node is buffered until the node is classified. CheckClosed must come last: any
 * reference still buffered then points at a node never classified, and it throws.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Persistence.Xml {
	
	
    [DoNotUseOutsideAssembly]
    internal class ExtensionContext : IContext {
        
        /// <summary>
        /// Nodes known to be non-extensions; references to them need no check.
        /// </summary>
        private Set<DocumentNode> nodes;
        
        private Dictionary<DocumentNode, ExtensionInfo> extensions;
        
        /// <summary>
        /// References seen before their target was classified, grouped by target, waiting for
        /// AddExtension or AddNonExtension.
        /// </summary>
        private Dictionary<DocumentNode, List<ReferenceInfo>> uncheckedReferences;

        private string extensionTypeName;
        
        public ExtensionContext(string extensionTypeName) {
        	// Reference equality keeps distinct nodes apart even if they compare as Equal.
        	ReferenceEqualityComparer<DocumentNode> rfc = ReferenceEqualityComparer<DocumentNode>.Default;
            this.nodes = new Set<DocumentNode>(rfc);
            this.extensions = new Dictionary<DocumentNode, ExtensionInfo>(rfc);
            this.uncheckedReferences = new Dictionary<DocumentNode, List<ReferenceInfo>>(rfc);
            this.extensionTypeName = extensionTypeName;
        }
        
        /// <summary>
        /// Replays any buffered references against the new info before recording it, so reference
        /// order does not matter; Dictionary.Add throws ArgumentException if the node was already
        /// added as an extension.
        /// </summary>
        public void AddExtension(DocumentNode extension, ExtensionInfo extensionInfo) {
            if (this.uncheckedReferences.ContainsKey(extension)) {
                List<ReferenceInfo> infos = this.uncheckedReferences[extension];
                foreach (ReferenceInfo referenceInfo in infos) {
                    extensionInfo.CheckReference(referenceInfo);
                }
                this.uncheckedReferences.Remove(extension);
            }
            this.extensions.Add(extension, extensionInfo);
        }
        
        /// <summary>
        /// Buffered references to a non-extension are simply discarded as legal.
        /// </summary>
        public void AddNonExtension(DocumentNode node) {
            if (this.uncheckedReferences.ContainsKey(node)) {
                this.uncheckedReferences.Remove(node);
            }
            this.nodes.Add(node);
        }
        
        /// <summary>
        /// Three cases for an unclassified target: check now if it is a known extension, append to
        /// its existing pending list, or start a new one-element list.
        /// </summary>
        public void AddReference(DocumentNode referencedNode, ReferenceInfo referenceInfo) {
            if (!this.nodes.Contains(referencedNode)) {
                if (this.extensions.ContainsKey(referencedNode)) {
                    this.extensions[referencedNode].CheckReference(referenceInfo);
                }
                else if (this.uncheckedReferences.ContainsKey(referencedNode)) {
                    this.uncheckedReferences[referencedNode].Add(referenceInfo);
                }
                else {
                    List<ReferenceInfo> infos = new List<ReferenceInfo>();
                    infos.Add(referenceInfo);
                    this.uncheckedReferences.Add(referencedNode, infos);
                }
            }
        }
        
        /// <summary>
        /// For one pending node with two references, the message has a 3-space-indented type line,
        /// an "are in" line, then two 6-space-indented reference descriptions.
        /// </summary>
        public void CheckClosed() {
            if ((this.uncheckedReferences.Count != 0)) {
                string indent = "   ";
                List<string> references = new List<string>()
                   ;
                foreach (KeyValuePair<DocumentNode, List<ReferenceInfo>> entry in this.uncheckedReferences) {
                    DocumentNode node = entry.Key;
                    List<ReferenceInfo> infos = entry.Value;
                    string reference = indent + Localization.Format("Illegal occurence(s) of a reference to a document node of type {0}.", new object[] { node.GetType() }) + Environment.NewLine + 
                        indent + "The illegal occurence(s) are in:" + Environment.NewLine +
                        string.Join(Environment.NewLine, infos.ConvertAll<string>(delegate(ReferenceInfo referenceInfo) { return indent + indent + referenceInfo.ToString();}).ToArray());
                    references.Add(reference);
                }
                throw new InvalidOperationException("Illegal references to document nodes of extension type " + this.extensionTypeName + ":" + Environment.NewLine +
                    string.Join(Environment.NewLine, references.ToArray()));
            }
        }
    }
}
