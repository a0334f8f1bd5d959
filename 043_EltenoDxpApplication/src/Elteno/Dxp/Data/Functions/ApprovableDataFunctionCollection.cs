/*
 * Groups the scripts found in a document by their trust-approval hash, so that each distinct
 * script appears once along with every document location where it occurs. AddScript wraps a
 * data-function transformation in an adapter picked by the type of the operation's producer, or
 * takes a data function directly, and AddItem then files it under its hash. Approving or revoking
 * through a group forwards the call to each script it holds. For transformations, that call
 * rebuilds the owning producer's transformation list with updated function definitions and writes
 * it back only when something changed. Items exposes one group per distinct hash.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataOperations;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Functions
{
    internal class ApprovableDataFunctionCollection
    {
        /// <summary>
        /// A set of scripts that share one trust hash, shown as a single IManagedScript whose
        /// descriptive and approval properties all come from the script the group was created with.
        /// </summary>
        private class ManagedScriptCollection : IManagedScript
        {
            /// <summary>
            /// The first script added under this hash; it supplies display text, code, service
            /// type, approval and identity for the whole group.
            /// </summary>
            private readonly IManagedScript dataFunctionDefinition;
            /// <summary>
            /// Keyed by owner node, so a later script with the same owner overwrites the earlier
            /// entry while totalOccurances still grows.
            /// </summary>
            private readonly Dictionary<DocumentNode, IManagedScript> scriptsByOwnerNode;
            /// <summary>
            /// Counts every AddItem call, including repeats for an owner already in the map, so it
            /// can exceed the number of locations.
            /// </summary>
            private int totalOccurances;

            public string DisplayName
            {
                get
                {
                    // Zero or one occurrence shows the plain name; two or more append the count,
                    // e.g. three additions of a script named "Clean" give "Clean (x3)".
                    if (totalOccurances < 2)
                    {
                        return dataFunctionDefinition.DisplayName;
                    }
                    else
                    {
                        return Localization.FormatInvariant("{0} (x{1})", dataFunctionDefinition.DisplayName, totalOccurances);
                    }
                }
            }

            public string Description
            {
                get
                {
                    return dataFunctionDefinition.Description;
                }
            }

            public TypeIdentifier ServiceType
            {
                get
                {
                    return dataFunctionDefinition.ServiceType;
                }
            }

            public string ScriptCode
            {
                get
                {
                    return dataFunctionDefinition.ScriptCode;
                }
            }

            public ScriptTrustApproval TrustApproval
            {
                get
                {
                    return dataFunctionDefinition.TrustApproval;
                }
            }

            public IApprovedScriptTrustIdentity Identity
            {
                get
                {
                    return dataFunctionDefinition.Identity;
                }
            }

            /// <summary>
            /// One entry per distinct owner node, regardless of how many times that owner was
            /// added.
            /// </summary>
            public IEnumerable<DocumentNode> GetLocations()
            {
                return scriptsByOwnerNode.Keys;
            }

            public ManagedScriptCollection(IManagedScript dataFunctionDefinition)
            {
                this.dataFunctionDefinition = dataFunctionDefinition;
                this.scriptsByOwnerNode = new Dictionary<DocumentNode, IManagedScript>();
            }

            public void AddItem(DocumentNode owner, IManagedScript script)
            {
                // Keeps every member's hash equal to the group's hash, so approving through the
                // group only ever touches identical script code.
                if (script.TrustApproval.Hash != dataFunctionDefinition.TrustApproval.Hash)
                {
                    throw ExceptionHelper.InvalidOperation("ManagedScriptCollection can only contain identical scripts");
                }

                this.scriptsByOwnerNode[owner] = script;
                totalOccurances++;
            }

            /// <summary>
            /// Forwards to each stored script, one per owner; a script overwritten by a later one
            /// for the same owner is not called.
            /// </summary>
            public void AddAdditionalApprovalForCurrentUser()
            {
                foreach (var managedScript in scriptsByOwnerNode.Values)
                {
                    managedScript.AddAdditionalApprovalForCurrentUser();
                }
            }

            public void RemoveAdditionalApprovalForCurrentUser()
            {
                foreach (var managedScript in scriptsByOwnerNode.Values)
                {
                    managedScript.RemoveAdditionalApprovalForCurrentUser();
                }
            }
        }

        /// <summary>
        /// Adapts a data-function transformation inside one producer to IManagedScript; approve and
        /// disapprove are closures that know how to rewrite that producer's transformations.
        /// </summary>
        private class ApprovableDataFunctionTransformation : IManagedScript
        {
            private readonly DataFunctionTransformation transformation;
            private readonly DocumentNode owner;
            private readonly Action approve;
            private readonly Action disapprove;

            private ApprovableDataFunctionTransformation(DataFunctionTransformation transformation, DocumentNode owner, Action approve, Action disapprove)
            {
                this.approve = approve;
                this.disapprove = disapprove;
                this.owner = owner;
                this.transformation = transformation;
            }

            /// <summary>
            /// Fallback for producers without a dedicated overload; the closures use the
            /// DataOperation-based Approve, which can only edit operations that allow replacing
            /// their transformations.
            /// </summary>
            internal static IManagedScript Create(DataFunctionTransformation transformation, DataOperation operation)
            {
                // The lambdas read transformation.FunctionDefinition when they run, not when they
                // are created, so they match on whatever definition the transformation holds at
                // approval time; only its hash is used for matching.
                return new ApprovableDataFunctionTransformation(transformation, operation.Producer, () => Approve(transformation.FunctionDefinition, operation, true), () => Approve(transformation.FunctionDefinition, operation, false));
            }

            /// <summary>
            /// Walks the operation's transformations, flips approval on every function
            /// transformation with the same hash, then writes the list back; if the operation
            /// cannot replace its transformations, a warning notification is shown instead and
            /// nothing changes.
            /// </summary>
            private static void Approve(DataFunctionDefinition functionDefinition, DataOperation dataOperation, bool approve)
            {
                bool HasSameScript(DataFunctionTransformation other)
                {
                    return other.FunctionDefinition.TrustApproval.Hash == functionDefinition.TrustApproval.Hash;
                }

                if (dataOperation is IHasTransformations hasTransformations && hasTransformations.CanReplaceTransformations())
                {
                    IList<DataTransformation> transformations = hasTransformations.GetTransformations();
                    bool save = false;

                    foreach (DataTransformation dataTransformation in transformations)
                    {
                        // Transformations already in the requested state are skipped, so save
                        // becomes true only when at least one definition actually changes.
                        if (dataTransformation is DataFunctionTransformation dataFunctionTransformation && HasSameScript(dataFunctionTransformation) && approve != dataFunctionTransformation.FunctionDefinition.IsApprovedByCurrentUser())
                        {
                            save = true;
                            if (approve)
                            {
                                // The Create methods return a definition that is assigned back
                                // onto the transformation, altering the entry in the list obtained
                                // above.
                                dataFunctionTransformation.FunctionDefinition = dataFunctionTransformation.FunctionDefinition.CreateWithAdditionalApprovalForCurrentUser();
                            }
                            else
                            {
                                dataFunctionTransformation.FunctionDefinition = dataFunctionTransformation.FunctionDefinition.CreateWithRevokedApprovalForCurrentUser();
                            }
                        }
                    }

                    if (save)
                    {
                        // Handing the edited list back is what makes the change take effect on the
                        // operation; skipped when nothing changed.
                        hasTransformations.ReplaceTransformations(transformations);
                    }
                }
                else
                {
                    NotificationService notificationService = ((DocumentNode)dataOperation.Producer).Context.GetService<NotificationService>();
                    // The table may be absent, in which case the summary is formatted with a null
                    // table name.
                    DataTable dataTable = ((DocumentNode)dataOperation.Producer).Context.GetAncestor<DataTable>();
                    notificationService.AddWarningNotification(Resources.ScriptTrustFailedTitle, Localization.FormatInvariant(Resources.ScriptTrustFailedSummary, dataTable?.Name), Localization.FormatInvariant(Resources.ScriptTrustFailedDetails, functionDefinition.DisplayName));
                }
            }

            /// <summary>
            /// Passes the producer's transformations and its ReplaceTransformations method to the
            /// list-based Approve; the lambdas read ImmutableTransformations at call time, so they
            /// always start from the current list.
            /// </summary>
            internal static ApprovableDataFunctionTransformation Create(DataFunctionTransformation transformation, ExternalColumnProducer producer)
            {
                return new ApprovableDataFunctionTransformation(transformation, producer,
                                             () => Approve(transformation.FunctionDefinition, true, producer.ImmutableTransformations, producer.ReplaceTransformations),
                                             () => Approve(transformation.FunctionDefinition, false, producer.ImmutableTransformations, producer.ReplaceTransformations));
            }

            /// <summary>
            /// Unlike the other overloads, this producer's transformations are read through its
            /// DataFlow but still written back through the producer.
            /// </summary>
            internal static ApprovableDataFunctionTransformation Create(DataFunctionTransformation transformation, SourceColumnProducer producer)
            {
                return new ApprovableDataFunctionTransformation(transformation, producer,
                                             () => Approve(transformation.FunctionDefinition, true, producer.DataFlow.ImmutableTransformations, producer.ReplaceTransformations),
                                             () => Approve(transformation.FunctionDefinition, false, producer.DataFlow.ImmutableTransformations, producer.ReplaceTransformations));
            }

            internal static ApprovableDataFunctionTransformation Create(DataFunctionTransformation transformation, DataTransformationColumnProducer producer)
            {
                return new ApprovableDataFunctionTransformation(transformation, producer,
                                             () => Approve(transformation.FunctionDefinition, true, producer.ImmutableTransformations, producer.ReplaceTransformations),
                                             () => Approve(transformation.FunctionDefinition, false, producer.ImmutableTransformations, producer.ReplaceTransformations));
            }

            internal static ApprovableDataFunctionTransformation Create(DataFunctionTransformation transformation, ConnectorImportColumnProducer producer)
            {
                return new ApprovableDataFunctionTransformation(transformation, producer,
                                             () => Approve(transformation.FunctionDefinition, true, producer.ImmutableTransformations, producer.ReplaceTransformations),
                                             () => Approve(transformation.FunctionDefinition, false, producer.ImmutableTransformations, producer.ReplaceTransformations));
            }

            public string DisplayName
            {
                get
                {
                    return transformation.FunctionDefinition.DisplayName;
                }
            }

            public string Description
            {
                get
                {
                    return transformation.FunctionDefinition.Description;
                }
            }

            /// <summary>
            /// Falls back to an empty string when the definition yields no script source.
            /// </summary>
            public string ScriptCode
            {
                get
                {
                    if (transformation.FunctionDefinition.TryGetScript(out string scriptSource))
                    {
                        return scriptSource;
                    }

                    return string.Empty;
                }
            }

            public TypeIdentifier ServiceType
            {
                get
                {
                    return transformation.FunctionDefinition.ServiceType;
                }
            }

            public ScriptTrustApproval TrustApproval
            {
                get
                {
                    return transformation.FunctionDefinition.TrustApproval;
                }
            }

            /// <summary>
            /// The function definition itself serves as the trust identity.
            /// </summary>
            public IApprovedScriptTrustIdentity Identity
            {
                get
                {
                    return transformation.FunctionDefinition;
                }
            }

            public void AddAdditionalApprovalForCurrentUser()
            {
                approve();
            }

            public void RemoveAdditionalApprovalForCurrentUser()
            {
                disapprove();
            }

            /// <summary>
            /// A transformation belongs to exactly one location, the producer that owns it.
            /// </summary>
            public IEnumerable<DocumentNode> GetLocations()
            {
                yield return owner;
            }

            /// <summary>
            /// Builds a new list from the current transformations, swapping each matching entry
            /// whose approval differs from the request for a clone with an updated definition, so
            /// the originals are never modified; the list is written back only if some entry was
            /// swapped.
            /// </summary>
            private static void Approve(DataFunctionDefinition dataFunctionDefinition, bool add, IEnumerable<DataTransformation> immutableTransformations, Action<IEnumerable<DataTransformation>, bool> setTransformations)
            {
                bool save = false;
                var transformations = new List<DataTransformation>(immutableTransformations);
                for (int i = 0; i < transformations.Count; i++)
                {
                    DataTransformation dataTransformation = transformations[i];
                    if (dataTransformation is DataFunctionTransformation dfTransformation
                            && dfTransformation.FunctionDefinition.TrustApproval.Hash == dataFunctionDefinition.TrustApproval.Hash)
                    {
                        if (add && !dfTransformation.FunctionDefinition.IsApprovedByCurrentUser())
                        {
                            // Cloning before assigning the new definition leaves the
                            // transformation in the immutable list untouched.
                            var newTransformation = (DataFunctionTransformation)dfTransformation.Clone();
                            newTransformation.FunctionDefinition = newTransformation.FunctionDefinition.CreateWithAdditionalApprovalForCurrentUser();
                            dataTransformation = newTransformation;
                            save = true;
                        }
                        else if (!add && dfTransformation.FunctionDefinition.IsApprovedByCurrentUser())
                        {
                            var newTransformation = (DataFunctionTransformation)dfTransformation.Clone();
                            newTransformation.FunctionDefinition = newTransformation.FunctionDefinition.CreateWithRevokedApprovalForCurrentUser();
                            dataTransformation = newTransformation;
                            save = true;
                        }
                    }

                    // Unmatched or unchanged entries are written back as they were, keeping list
                    // order and count intact.
                    transformations[i] = dataTransformation;
                }

                if (save)
                {
                    // Called only when at least one clone was made; the second argument is passed
                    // through to the producer's ReplaceTransformations unchanged.
                    setTransformations(transformations, true);
                }
            }
        }

        /// <summary>
        /// Maps a trust hash to the group holding every script with that hash.
        /// </summary>
        private readonly Dictionary<string, ManagedScriptCollection> items = new Dictionary<string, ManagedScriptCollection>();

        /// <summary>
        /// The first script seen with a hash creates the group and becomes its defining script;
        /// later scripts with the same hash join it. Each location is added separately, so a script
        /// with several locations counts several times, and one with no locations leaves the group
        /// with nothing added.
        /// </summary>
        private void AddItem(IManagedScript managedScript)
        {
            if (!items.TryGetValue(managedScript.TrustApproval.Hash, out ManagedScriptCollection approvableDataFunctions))
            {
                approvableDataFunctions = new ManagedScriptCollection(managedScript);
                items[managedScript.TrustApproval.Hash] = approvableDataFunctions;
            }

            foreach (DocumentNode location in managedScript.GetLocations())
            {
                approvableDataFunctions.AddItem(location, managedScript);
            }
        }

        /// <summary>
        /// Type patterns are tried top to bottom and the first match wins; any other producer type
        /// falls to the DataOperation-based adapter.
        /// </summary>
        internal void AddScript(DataFunctionTransformation transformation, DataOperation dataOperation)
        {
            switch (dataOperation.Producer)
            {
                case DataTransformationColumnProducer dataTransformationColumnProducer:
                    AddItem(ApprovableDataFunctionTransformation.Create(transformation, dataTransformationColumnProducer));
                    break;
                case ExternalColumnProducer externalColumnProducer:
                    AddItem(ApprovableDataFunctionTransformation.Create(transformation, externalColumnProducer));
                    break;
                case SourceColumnProducer sourceColumnProducer:
                    AddItem(ApprovableDataFunctionTransformation.Create(transformation, sourceColumnProducer));
                    break;
                case ConnectorImportColumnProducer connectorImportColumnProducer:
                    AddItem(ApprovableDataFunctionTransformation.Create(transformation, connectorImportColumnProducer));
                    break;
                default:
                    AddItem(ApprovableDataFunctionTransformation.Create(transformation, dataOperation));
                    break;
            }
        }

        /// <summary>
        /// A data function is already an IManagedScript, so it is filed directly under its hash
        /// with its own locations.
        /// </summary>
        internal void AddScript(DataFunctionImpl dataFunction)
        {
            AddItem(dataFunction);
        }

        /// <summary>
        /// One entry per distinct trust hash.
        /// </summary>
        public IEnumerable<IManagedScript> Items
        {
            get
            {
                return items.Values;
            }
        }
    }
}
