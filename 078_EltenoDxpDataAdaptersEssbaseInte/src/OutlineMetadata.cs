using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Deserializes a cube's outline description from a binary stream in one fixed sequence: scalar
    /// settings, cube information, substitution variables, account labels, accounts and dimensions.
    /// Each list is preceded by an Int64 count. Account labels go into a dictionary keyed by
    /// handle, and that dictionary is passed to each label as it is read and then to each account,
    /// so labels must come before accounts in the stream.
    /// </summary>
    internal class OutlineMetadata
    {
        internal OutlineMetadata(BinaryReader reader)
        {
            CaseSensitive = reader.ReadBoolean();
            OutlineType = reader.ReadString();
            SupportsDuplicateMemberNames = reader.ReadBoolean();
            SupportsTypedMembers = reader.ReadBoolean();
            SupportsVaryingAttributes = reader.ReadBoolean();
            // ImpliedShare is read as a single raw byte, not as a bool.
            ImpliedShare = reader.ReadByte();
            DateFormatString = reader.ReadString();
            AccountDimensionName = reader.ReadString();
            DefaultMeasureUniqueName = reader.ReadString();
            AliasTableName = reader.ReadString();
            ApplicationStorageType = reader.ReadString();
            ApplicationLocale = reader.ReadString();
            UnicodeMode = reader.ReadString();
            // Cube information reads its own fields from the same stream, straight after the
            // scalar settings.
            CubeInformation = new CubeInformation(reader);

            // A count of zero gives an empty array rather than null.
            long substVarCount = reader.ReadInt64();
            SubstitutionVariables = new SubstitutionVariable[substVarCount];
            for(int i = 0; i < substVarCount; i++)
            {
                SubstitutionVariables[i] = new SubstitutionVariable(reader);
            }

            long accHandleCount = reader.ReadInt64();
            Dictionary<long, AccountLabel> loadedLabels = new Dictionary<long, AccountLabel>();
            for (long i = 0; i < accHandleCount; ++i)
            {
                long handle = reader.ReadInt64();
                // The dictionary given to each label holds only the labels read before it, because
                // the new label is stored after its constructor returns. A repeated handle
                // replaces the earlier entry.
                loadedLabels[handle] = new AccountLabel(reader, loadedLabels);
            }
            long accountCount = reader.ReadInt64();
            Accounts = new AccountMetadata[accountCount];
            for(int i = 0;i < accountCount;i++)
            {
                Accounts[i] = new AccountMetadata(reader, loadedLabels);
            }

            // Dimensions are read without the label dictionary and form the last section of this
            // object.
            long dimCount = reader.ReadInt64();
            Dimensions = new DimensionMetadata[dimCount];
            for(int i = 0;i < dimCount;i++)
            {
                Dimensions[i] = new DimensionMetadata(reader);
            }
        }

        public bool CaseSensitive { get; private set; }
        public string OutlineType { get; private set; }
        public bool SupportsDuplicateMemberNames { get; private set; }
        public bool SupportsTypedMembers { get; private set; }
        public bool SupportsVaryingAttributes { get; private set; }
        public byte ImpliedShare { get; private set; }
        public string DateFormatString { get; private set; }
        public string AccountDimensionName { get; private set; }
        public string DefaultMeasureUniqueName { get; private set; }
        public string AliasTableName { get; private set; }
        public string ApplicationStorageType { get; private set; }
        public string ApplicationLocale { get; private set; }
        public string UnicodeMode { get; private set; }

        public CubeInformation CubeInformation { get; private set; }
        public SubstitutionVariable[] SubstitutionVariables { get; private set; }
        public AccountMetadata[] Accounts { get; private set; }
        public DimensionMetadata[] Dimensions { get; private set; }
    }
}
