using System;
using System.IO;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Data transfer object for EssLcttAcctMetaData, to be serialized when Java server is returning account meta data.
    /// </summary>
    internal class AccountMetadata
    {
        /// <summary>
        /// Reads the account's member information, followed by a reference number for its enclosing label.
        /// The enclosing label is looked up in loadedAccountLabels by that reference; an unknown reference gives none.
        /// </summary>
        internal AccountMetadata(BinaryReader reader, IDictionary<long, AccountLabel> loadedAccountLabels)
        {
            // The read order here is the wire format; adding or reordering a field breaks every
            // message after it.
            Name = reader.ReadString();
            UniqueName = reader.ReadString();
            FullName = reader.ReadString();
            Alias = reader.ReadString();
            // Whitespace-only aliases become null, matching AccountLabel.
            if (string.IsNullOrWhiteSpace(Alias)) Alias = null;

            Description = reader.ReadString();
            // DataType, GenerationNumber, ShareOption and ConsolidationType are each two bytes on
            // the wire; SolveOrder is a single byte.
            DataType = reader.ReadUInt16();
            GenerationNumber = reader.ReadUInt16();
            ConsolidationOperator = reader.ReadString();
            SharedMember = reader.ReadBoolean();
            DataStorage = reader.ReadString();
            ShareOption = reader.ReadUInt16();
            ConsolidationType = reader.ReadUInt16();
            Expression = reader.ReadString();
            SolveOrder = reader.ReadByte();

            // The enclosing label must already be in loadedAccountLabels, so labels precede the
            // accounts they enclose; an unknown reference leaves EnclosingLabel null.
            var encloserReference = reader.ReadInt64();            
            AccountLabel encloser;
            EnclosingLabel = loadedAccountLabels.TryGetValue(encloserReference, out encloser) ? encloser : null;
        }

        /// <summary>
        /// Single-character values compared against ConsolidationOperator as read from the wire.
        /// </summary>
        public const string ConsolidationOperatorAdd = "+";
        public const string ConsolidationOperatorSub = "-";
        public const string ConsolidationOperatorMult = "*";
        public const string ConsolidationOperatorDiv = "/";
        public const string ConsolidationOperatorPercent = "%";
        public const string ConsolidationOperatorNoop = "~";
        public const string ConsolidationOperatorNever = "^";

        /// <summary>
        /// The name of the account label.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The unique name of the account label.
        /// </summary>
        public string UniqueName { get; private set; }

        /// <summary>
        /// The full name of the of the account label.
        /// </summary>
        public string FullName { get; private set; }

        /// <summary>
        /// The alias of the of the account label.
        /// </summary>
        public string Alias { get; private set; }
        
        /// <summary>
        /// The description of the of the account label.
        /// </summary>
        public string Description { get; private set; }
        
        /// <summary>
        /// Data Type of the of the account label.
        /// </summary>
        public ushort DataType { get; private set; }
        
        /// <summary>
        /// Generation number of the of the account label.
        /// </summary>
        public ushort GenerationNumber { get; private set; }

        /// <summary>
        /// Consolidation Operator
        /// </summary>
        public string ConsolidationOperator { get; private set; }
        
        /// <summary>
        /// IssharedMember 
        /// </summary>
        public bool SharedMember { get; private set; }
        
        /// <summary>
        /// ShareOption 
        /// </summary>
        public ushort ShareOption { get; private set; }
        
        /// <summary>
        /// ConsolidationType
        /// </summary>
        public ushort ConsolidationType { get; private set; }
        
        /// <summary>
        /// DataStorage
        /// </summary>
        public string DataStorage { get; private set; }

        /// <summary>
        /// Essbase Expression
        /// </summary>
        public string Expression { get; private set; }        

        /// <summary>
        /// SolveOrder
        /// </summary>
        public byte SolveOrder { get; private set; }

        /// <summary>
        /// Enclosing label as it is used in account tree.
        /// </summary>
        public AccountLabel EnclosingLabel { get; private set; }
    }
}
