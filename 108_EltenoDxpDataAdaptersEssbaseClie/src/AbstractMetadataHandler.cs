/*
 * Serializes a cube outline's metadata from a native handle onto a binary stream. WriteOutline
 * reads the root outline record and writes its flags and names, then the cube timestamps. It then
 * writes counted sections for substitution variables, account labels, accounts and dimensions, and
 * each dimension carries its own counted generations and hierarchies. The field order is the wire
 * format, so a reader must consume exactly this sequence. The method owns the handle and disposes
 * it when done, whether or not writing succeeded.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;
using Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client
{
    /// <summary>
    /// Declares no abstract members of its own: subclasses still implement Run from CommandHandler
    /// and can use WriteOutline as a shared helper.
    /// </summary>
    internal abstract class AbstractMetadataHandler : CommandHandler
    {
        /// <summary>
        /// Takes ownership of metadataHandle: the finally block disposes it on every exit, so
        /// callers must not use it afterwards. If a write throws partway through, the exception
        /// propagates and the stream holds a truncated record.
        /// </summary>
        protected static void WriteOutline(MetadataHandle metadataHandle, BinaryWriter writer)
        {
            try
            {
                // Root is read once, and every static MetadataHandle lookup below receives this
                // record or its dimensions.
                Cxx.OutlineMetadata outlineMetadata = metadataHandle.Root;

                // BinaryWriter writes a bool as one byte and a string with a length prefix, and
                // Write(string) throws on null. That is why every nullable string is replaced with
                // an empty one, so the reader cannot tell null from empty.
                writer.Write(outlineMetadata.CaseSensitive);
                writer.Write(outlineMetadata.OutlineType ?? string.Empty);
                writer.Write(outlineMetadata.SupportsDuplicateMemberNames);
                writer.Write(outlineMetadata.SupportsTypedMembers);
                writer.Write(outlineMetadata.SupportsVaryingAttributes);
                writer.Write(outlineMetadata.ImpliedShare);
                writer.Write(outlineMetadata.DateFormatString ?? string.Empty);
                writer.Write(outlineMetadata.AccountDimensionName ?? string.Empty);
                writer.Write(outlineMetadata.DefaultMeasureUniqueName ?? string.Empty);
                writer.Write(outlineMetadata.AliasTableName ?? string.Empty);
                writer.Write(outlineMetadata.ApplicationStorageType ?? string.Empty);
                writer.Write(outlineMetadata.ApplicationLocale ?? string.Empty);
                writer.Write(outlineMetadata.UnicodeMode ?? string.Empty);

                // The native cube information is copied into the transfer type, which writes its
                // six timestamp values itself through WriteOn.
                Cxx.CubeInformation cubeInformation = MetadataHandle.GetCubeInformation(outlineMetadata);

                new Internal.Transfer.CubeInformation(
                    cubeInformation.OutlineModificationTimestamp,
                    cubeInformation.OutlineModificationTime,
                    cubeInformation.DbLoadedTimestamp,
                    cubeInformation.DbLoadedTime,
                    cubeInformation.DbCalculatedTimestamp,
                    cubeInformation.DbCalculatedTime).WriteOn(writer);

                // Each section writes its count first and then one record per enumerated item.
                // Nothing else marks where a section ends, so the stream is only readable if the
                // enumeration yields exactly that many items.
                writer.Write(outlineMetadata.SubstitutionVariablesCount);
                foreach (Cxx.SubstitutionVariable substitutionVariable in MetadataHandle.GetSubstitutionVariables(outlineMetadata))
                {
                    writer.Write(substitutionVariable.ApplicationName ?? string.Empty);
                    writer.Write(substitutionVariable.DatabaseName ?? string.Empty);
                    writer.Write(substitutionVariable.VariableName ?? string.Empty);
                    writer.Write(substitutionVariable.VariableValue ?? string.Empty);
                }

                writer.Write(outlineMetadata.AccountLabelsCount);
                foreach (var labelHandle in MetadataHandle.GetAccountLabels(outlineMetadata))
                {
                    // The label key comes before the label's fields, and ParentLabel is cast to
                    // long so it always takes eight bytes on the wire.
                    writer.Write(labelHandle.Key);
                    Cxx.AccountLabel value = labelHandle.Value;
                    writer.Write(value.Name ?? string.Empty);
                    writer.Write(value.FullName ?? string.Empty);
                    writer.Write(value.Alias ?? string.Empty);
                    writer.Write((long)value.ParentLabel);
                }

                writer.Write(outlineMetadata.AccountsCount);
                foreach (Cxx.AccountMetadata accountMetadata in MetadataHandle.GetAccounts(outlineMetadata))
                {
                    writer.Write(accountMetadata.Name ?? string.Empty);
                    writer.Write(accountMetadata.UniqueName ?? string.Empty);
                    writer.Write(accountMetadata.FullName ?? string.Empty);
                    writer.Write(accountMetadata.Alias ?? string.Empty);
                    writer.Write(accountMetadata.Description ?? string.Empty);
                    writer.Write(accountMetadata.DataType);
                    writer.Write(accountMetadata.GenerationNumber);
                    writer.Write(accountMetadata.ConsolidationOperator ?? string.Empty);
                    writer.Write(accountMetadata.SharedMember);
                    writer.Write(accountMetadata.DataStorage ?? string.Empty);
                    writer.Write(accountMetadata.ShareOption);
                    writer.Write(accountMetadata.ConsolidationType);
                    writer.Write(accountMetadata.Expression ?? string.Empty);
                    writer.Write(accountMetadata.SolveOrder);
                    // EnclosingLabel, like ParentLabel above, is written as a 64-bit integer.
                    writer.Write((long)accountMetadata.EnclosingLabel);
                }

                writer.Write(outlineMetadata.DimensionsCount);
                foreach (Cxx.DimensionMetadata dimensionMetadata in MetadataHandle.GetDimensions(outlineMetadata))
                {
                    writer.Write(dimensionMetadata.Name ?? string.Empty);
                    writer.Write(dimensionMetadata.UniqueName ?? string.Empty);
                    writer.Write(dimensionMetadata.Description ?? string.Empty);
                    writer.Write(dimensionMetadata.Category ?? string.Empty);
                    writer.Write(dimensionMetadata.DimensionType);
                    writer.Write(dimensionMetadata.Dynamic);
                    writer.Write(dimensionMetadata.DimensionDistributionType ?? string.Empty);
                    writer.Write(dimensionMetadata.DeclaredDimensionSize);
                    writer.Write(dimensionMetadata.ActualDimensionSize);
                    writer.Write(dimensionMetadata.MinGenerationNumber);
                    writer.Write(dimensionMetadata.MaxGenerationNumber);

                    // Generations and hierarchies are nested inside each dimension record. For
                    // example, dimensions A and B with 3 and 1 generations give: A's fields, 3,
                    // three generation records, A's hierarchy count and records, then B's fields,
                    // 1, one generation record, and so on.
                    writer.Write(dimensionMetadata.GenerationsCount);
                    foreach (var generationMetadata in MetadataHandle.GetGenerations(dimensionMetadata))
                    {
                        writer.Write(generationMetadata.Name ?? string.Empty);
                        writer.Write(generationMetadata.UniqueName ?? string.Empty);
                        writer.Write(generationMetadata.GenerationNumber);
                        writer.Write(generationMetadata.LevelType);
                        writer.Write(generationMetadata.DataType);
                    }

                    writer.Write(dimensionMetadata.HierarchiesCount);
                    foreach (Cxx.HierarchyMetadata hierarchyMetadata in MetadataHandle.GetMultipleHierarchies(dimensionMetadata))
                    {
                        writer.Write(hierarchyMetadata.Name ?? string.Empty);
                        writer.Write(hierarchyMetadata.UniqueName ?? string.Empty);
                        writer.Write(hierarchyMetadata.FullName ?? string.Empty);
                        writer.Write(hierarchyMetadata.Alias ?? string.Empty);
                        writer.Write(hierarchyMetadata.Description ?? string.Empty);
                        writer.Write(hierarchyMetadata.Dynamic);
                        writer.Write(hierarchyMetadata.MaxGenerationNumber);
                    }
                }
            }
            finally
            {
                // Runs even when a write throws, so the native handle is released on every path.
                metadataHandle.Dispose();
            }
        }
    }
}
