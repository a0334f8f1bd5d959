/*
 * Holds the outcome of fetching WMS capabilities for the data cache. The result is either a
 * capabilities object or an issue title, message and severity rank, depending on which constructor
 * built it. The cache sizes the entry through ByteSize.
 */
using System;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Application.Visuals.Components;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Application.Visuals.Maps {
    /// <summary>
    /// WmsRawDataResult string representation encapsulates the situation where the context service did not complete normally.
    /// </summary>
    internal class WmsRawDataResult : IDataCacheValueType {

        /// <summary>
        /// Constructor
        /// </summary>
        public WmsRawDataResult(string issueTitle, string issueMessage, SeverityRank issueRank) {
            IssueTitle = issueTitle;
            IssueMessage = issueMessage;
            IssueRank = issueRank;
        }

        /// <summary>
        /// Constructor for a valid result.
        /// </summary>
        public WmsRawDataResult(WmsCapabilities wmsCapabilities) {
            // The issue title and message stay null here, so ByteSize counts only the pointer and
            // the capabilities.
            WmsCapabilities = wmsCapabilities;
        }

        public WmsCapabilities WmsCapabilities {
            get;
            set;
        }
        
        public SeverityRank IssueRank {
            get;
            set;
        }
        public string IssueMessage {
            get;
            set;
        }
        public string IssueTitle {
            get;
            set;
        }

        public int ByteSize {
            // Adds the pointer size, two bytes per message character, one per title character and
            // the capabilities' own size, with null parts adding zero. For example, a 64-bit
            // process with message "abc", title "ab" and no capabilities gives 8+6+2=16.
            get { return Marshal.SizeOf(typeof(IntPtr)) + (IssueMessage == null ? 0 : 2 * IssueMessage.Length) + (IssueTitle == null ? 0 : IssueTitle.Length) + (WmsCapabilities == null ? 0 : WmsCapabilities.ByteSize); }
        }

        public bool Immutable {
            get { return true; }
        }

        public int SizeWithChildren {
            // ByteSize already includes the capabilities' size, so no child sizes are added here.
            get { return ByteSize; }
        }
    }
}
