/*
 * Models one external action as a document node: a name, a description, an icon, an endpoint,
 * input columns and a managed slot for a signed snapshot of the action. Sign stores a signature
 * and records the file format version it is valid for. VerifyConsistency compares the live action
 * with that snapshot, VerifyInformationFlow compares the data the inputs reach with the signed
 * origins, and Verify runs these checks in a fixed order. Persistence is versioned:
 * ValidSignatureVersion exists only from version 58, so the deserializing constructor,
 * GetObjectData and Rewrite each branch on the file version being read or written.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Persisted at version 58. The type was added at 56 and the ValidSignatureVersion field at 58,
	/// so older files lack that field and have to be defaulted when read.
	/// </summary>
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "ValidSignatureVersion", typeof(string))]
	internal class ExternalAction : DocumentNode, PersistenceManager.IRewriteForOlderFileVersion
	{
		/// <summary>
		/// Used to log signing an inconsistent action as an error and a failed consistency check in
		/// Verify as a warning.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(typeof(ExternalAction));

		/// <summary>
		/// Child node holding one undoable icon choice, which it maps both to an SVG path and to a
		/// Visuals icon value.
		/// </summary>
		[Serializable]
		[PersistenceVersion(56, 0)]
		[PersistenceCompatibilityTypeAdded(56, 0)]
		internal class ActionIcon : DocumentNode
		{
			public abstract class PropertyNames : DocumentNode.PropertyNames
			{
				public static readonly PropertyName IconType = DocumentNode.PropertyNames.CreatePropertyName("IconType");
			}

			/// <summary>
			/// Starts as IconType.Action for new icons and is restored from the stream when
			/// deserialized.
			/// </summary>
			private readonly UndoableProperty<IconType> iconType;

			internal IconType Type
			{
				get
				{
					return iconType.Value;
				}
				set
				{
					iconType.Value = value;
				}
			}

			/// <summary>
			/// Derived on every read from the current Type, so it throws in the same cases
			/// IconTypeToSvg does.
			/// </summary>
			internal string Svg => IconTypeToSvg(Type);

			internal Visuals.ActionIcon ActionIconName
			{
				get
				{
					// Each IconType member handled here maps to exactly one Visuals.ActionIcon.
					// Any other value, such as an integer cast to IconType, reaches the default
					// branch and throws instead of returning a fallback.
					switch (Type)
					{
					case IconType.Action:
						return Visuals.ActionIcon.Actions;
					case IconType.AddCircle:
						return Visuals.ActionIcon.AddWithCircle;
					case IconType.Email:
						return Visuals.ActionIcon.Email;
					case IconType.ExternalLink:
						return Visuals.ActionIcon.ExternalLink;
					case IconType.Save:
						return Visuals.ActionIcon.Save;
					case IconType.Download:
						return Visuals.ActionIcon.DownloadIcon;
					case IconType.Share:
						return Visuals.ActionIcon.Share;
					case IconType.Flag:
						return Visuals.ActionIcon.Flag;
					case IconType.Attention:
						return Visuals.ActionIcon.AttentionGrey;
					case IconType.Comment:
						return Visuals.ActionIcon.Comment;
					case IconType.Refresh:
						return Visuals.ActionIcon.Refresh;
					case IconType.Cloud:
						return Visuals.ActionIcon.Cloud;
					case IconType.Schedule:
						return Visuals.ActionIcon.Schedule;
					case IconType.Help:
						return Visuals.ActionIcon.Help;
					case IconType.Browse:
						return Visuals.ActionIcon.Browse;
					case IconType.Play:
						return Visuals.ActionIcon.Play;
					case IconType.Paus:
						return Visuals.ActionIcon.Pause;
					case IconType.Home:
						return Visuals.ActionIcon.Home;
					case IconType.Show:
						return Visuals.ActionIcon.Show;
					case IconType.Hide:
						return Visuals.ActionIcon.Hide;
					case IconType.Tag:
						return Visuals.ActionIcon.Tags;
					case IconType.Lock:
						return Visuals.ActionIcon.Lock;
					case IconType.Thrash:
						return Visuals.ActionIcon.Trash;
					case IconType.Edit:
						return Visuals.ActionIcon.Edit;
					case IconType.Time:
						return Visuals.ActionIcon.Time;
					case IconType.Pin:
						return Visuals.ActionIcon.Pinned;
					case IconType.Favorite:
						return Visuals.ActionIcon.Favorite;
					case IconType.Notification:
						return Visuals.ActionIcon.Notification;
					case IconType.Close:
						return Visuals.ActionIcon.Close;
					case IconType.Check:
						return Visuals.ActionIcon.Check;
					case IconType.Heart:
						return Visuals.ActionIcon.Heart;
					case IconType.ThumbUp:
						return Visuals.ActionIcon.ThumbUp;
					case IconType.ThumbDown:
						return Visuals.ActionIcon.ThumbDown;
					case IconType.Unlock:
						return Visuals.ActionIcon.Unlock;
					case IconType.Export:
						return Visuals.ActionIcon.ExportIcon;
					default:
						throw new InvalidOperationException($"No url for {"IconType"} {Type}");
					}
				}
			}

			internal ActionIcon()
			{
				CreateProperty(PropertyNames.IconType, out iconType, IconType.Action);
			}

			protected ActionIcon(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
				DeserializeProperty(info, context, PropertyNames.IconType, out iconType);
			}

			protected override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				SerializeProperty(info, context, iconType);
			}

			/// <summary>
			/// Static, so a path can be resolved from a bare IconType, for example a stored
			/// signable icon type, without creating a node. The returned paths are relative image
			/// resources.
			/// </summary>
			public static string IconTypeToSvg(IconType type)
			{
				switch (type)
				{
				case IconType.Action:
					return "Images/Actions/actions_16x16.svg";
				case IconType.AddCircle:
					return "Images/Actions/addWithCirkle_16x16.svg";
				case IconType.Email:
					return "Images/Actions/email_16x16.svg";
				case IconType.ExternalLink:
					return "Images/Actions/externalLink_16x16.svg";
				case IconType.Save:
					return "Images/Actions/save_16x16.svg";
				case IconType.Download:
					return "Images/Actions/downloadIcon_16x16.svg";
				case IconType.Share:
					return "Images/Actions/share_16x16.svg";
				case IconType.Flag:
					return "Images/Actions/flag_16x16.svg";
				case IconType.Attention:
					return "Images/Actions/attention_16x16.svg";
				case IconType.Comment:
					return "Images/Actions/comment_16x16.svg";
				case IconType.Refresh:
					return "Images/Actions/refresh_16x16.svg";
				case IconType.Cloud:
					return "Images/Actions/cloud_16x16.svg";
				case IconType.Schedule:
					return "Images/Actions/schedule_16x16.svg";
				case IconType.Help:
					return "Images/Actions/help_16x16.svg";
				case IconType.Browse:
					return "Images/Actions/browse_16x16.svg";
				case IconType.Play:
					return "Images/Actions/play_16x16.svg";
				case IconType.Paus:
					return "Images/Actions/paus_16x16.svg";
				case IconType.Home:
					return "Images/Actions/home_16x16.svg";
				case IconType.Show:
					return "Images/Actions/show_16x16.svg";
				case IconType.Hide:
					return "Images/Actions/hide_16x16.svg";
				case IconType.Tag:
					return "Images/Actions/tags_16x16.svg";
				case IconType.Lock:
					return "Images/Actions/lock_16x16.svg";
				case IconType.Thrash:
					return "Images/Actions/thrash_16x16.svg";
				case IconType.Edit:
					return "Images/Actions/edit_16x16.svg";
				case IconType.Time:
					return "Images/Actions/time_16x16.svg";
				case IconType.Pin:
					return "Images/Actions/pinned_16x16.svg";
				case IconType.Favorite:
					return "Images/Actions/favourite_16x16.svg";
				case IconType.Notification:
					return "Images/Actions/notification_16x16.svg";
				case IconType.Close:
					return "Images/Actions/close_16x16.svg";
				case IconType.Check:
					return "Images/Actions/check_16x16.svg";
				case IconType.Heart:
					return "Images/Actions/heart_16x16.svg";
				case IconType.ThumbUp:
					return "Images/Actions/thumbUp_16x16.svg";
				case IconType.ThumbDown:
					return "Images/Actions/thumbDown_16x16.svg";
				case IconType.Unlock:
					return "Images/Actions/unlock_16x16.svg";
				case IconType.Export:
					return "Images/Actions/export_16x16.svg";
				default:
					throw new InvalidOperationException($"No url for {"IconType"} {type}");
				}
			}
		}

		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Name = DocumentNode.PropertyNames.CreatePropertyName("Name");

			public static readonly PropertyName Icon = DocumentNode.PropertyNames.CreatePropertyName("Icon");

			public static readonly PropertyName Description = DocumentNode.PropertyNames.CreatePropertyName("Description");

			public static readonly PropertyName EndPoint = DocumentNode.PropertyNames.CreatePropertyName("EndPoint");

			public static readonly PropertyName Inputs = DocumentNode.PropertyNames.CreatePropertyName("Inputs");

			public static readonly PropertyName ManagedSignedExternalAction = DocumentNode.PropertyNames.CreatePropertyName("ManagedSignedExternalAction");

			public static readonly PropertyName ValidSignatureVersion = DocumentNode.PropertyNames.CreatePropertyName("ValidSignatureVersion");
		}

		/// <summary>
		/// Undoable, so a rename can be undone. The setter keeps it unique within a containing
		/// ExternalActionCollection.
		/// </summary>
		private readonly UndoableProperty<string> name;

		private readonly UndoableProperty<string> description;

		/// <summary>
		/// The icon, inputs and managed signed action are read-only child nodes: created once in
		/// the constructor or restored from the stream, and never replaced, only changed inside.
		/// </summary>
		private readonly ActionIcon icon;

		private readonly UndoableProperty<ExternalActionEndPoint> endPoint;

		private readonly ExternalActionInputCollection inputs;

		private readonly ManagedSignedExternalAction managedSignedExternalAction;

		/// <summary>
		/// Stays null for a new action until Sign sets it. Rewrite may lower it when the document
		/// is saved for an older format.
		/// </summary>
		private readonly UndoableProperty<string> validSignatureVersion;

		public string Name
		{
			get
			{
				return name.Value;
			}
			set
			{
				// Null or empty names are rejected. Inside a collection, a name that differs
				// ordinally from the current one goes through the collection's unique-name
				// generator. Setting the current name again skips that step; otherwise the
				// action's own existing name would count as taken. Example: with "Send" and "Mail"
				// in the collection, renaming "Mail" to "Send" stores whatever non-clashing name
				// the generator produces, not "Send".
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				ExternalActionCollection ancestor = this.GetAncestor<ExternalActionCollection>();
				if (ancestor != null && !StringExtensionMethods.EqualsOrdinal(value, Name))
				{
					name.Value = ancestor.CreateUniqueName(value);
				}
				else
				{
					name.Value = value;
				}
			}
		}

		public ActionIcon Icon => icon;

		public string Description
		{
			get
			{
				return description.Value;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				description.Value = value;
			}
		}

		public ExternalActionEndPoint EndPoint
		{
			get
			{
				return endPoint.Value;
			}
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				endPoint.Value = value;
			}
		}

		public ExternalActionInputCollection Inputs => inputs;

		public ManagedSignedExternalAction ManagedSignedExternalAction => managedSignedExternalAction;

		internal string ValidSignatureVersion => validSignatureVersion.Value;

		/// <summary>
		/// An action is enabled exactly when its inputs report enabled. The tooltip depends on
		/// this.
		/// </summary>
		public bool Enabled => Inputs.Enabled;

		public string Tooltip
		{
			get
			{
				// While disabled, the tooltip formats the localized message with the action name
				// and the names of the markings that are still empty, joined by ", " (for example
				// "Marking1, Marking2"). While enabled, it is just the name.
				if (!Enabled)
				{
					return Localization.Format(Elteno.Dxp.Application.Properties.Resources.ExternalAction_Requires_Marking, Name, string.Join(", ", inputs.EmptyMarkings.Select((DataMarkingSelection marking) => marking.Name)));
				}
				return Name;
			}
		}

		/// <summary>
		/// A new action has an empty description, no inputs, the default icon, an empty managed
		/// signed action and a null ValidSignatureVersion, meaning it has never been signed.
		/// </summary>
		public ExternalAction(string name, ExternalActionEndPoint endPoint)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
			Robustness.ValidateArgumentNotNull("endPoint", endPoint);
			CreateProperty(PropertyNames.Name, out this.name, name);
			CreateProperty(PropertyNames.Description, out description, string.Empty);
			CreateProperty(PropertyNames.EndPoint, out this.endPoint, endPoint);
			CreateReadOnlyProperty(PropertyNames.Inputs, new ExternalActionInputCollection(), out inputs);
			CreateReadOnlyProperty(PropertyNames.Icon, new ActionIcon(), out icon);
			CreateReadOnlyProperty(PropertyNames.ManagedSignedExternalAction, new ManagedSignedExternalAction(), out managedSignedExternalAction);
			CreateProperty(PropertyNames.ValidSignatureVersion, out validSignatureVersion, null);
		}

		protected ExternalAction(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Name, out name);
			DeserializeProperty(info, context, PropertyNames.Description, out description);
			DeserializeProperty(info, context, PropertyNames.EndPoint, out endPoint);
			DeserializeReadOnlyProperty(info, context, PropertyNames.Inputs, out inputs);
			DeserializeReadOnlyProperty(info, context, PropertyNames.Icon, out icon);
			DeserializeReadOnlyProperty(info, context, PropertyNames.ManagedSignedExternalAction, out managedSignedExternalAction);
			// Files written before persistence version 58 carry no ValidSignatureVersion. Such
			// actions are given FileMetadata.FileFormatVersion121 instead of null, so a signature
			// loaded from an old file still has a version to compare against in Rewrite.
			if (context.GetPersistedVersion(info, typeof(ExternalAction)).IsLessThan(58, 0))
			{
				CreateProperty(PropertyNames.ValidSignatureVersion, out validSignatureVersion, FileMetadata.FileFormatVersion121);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ValidSignatureVersion, out validSignatureVersion);
			}
		}

		/// <summary>
		/// Resolves a column origin for each input in order and returns that input's error as soon
		/// as one cannot be resolved. Each resolved origin is recorded by input name and visited by
		/// the set builder. The builder then adds origins for the document properties it detected,
		/// using the document's DataManager. Any invalid reason collected along the way turns the
		/// whole result into a column-origin error before any diff is computed.
		/// </summary>
		public InformationFlowVerificationResult VerifyInformationFlow()
		{
			SourceColumnOriginSetBuilder sourceColumnOriginSetBuilder = new SourceColumnOriginSetBuilder();
			ImmutableListBuilder<ExternalActionInputColumnOrigin> immutableListBuilder = new ImmutableListBuilder<ExternalActionInputColumnOrigin>(Array.Empty<ExternalActionInputColumnOrigin>());
			foreach (ExternalActionInput input in inputs)
			{
				if (!input.TryGetColumnOrigin(out ColumnOrigin result, out InformationFlowVerificationError error))
				{
					return InformationFlowVerificationResult.CreateError(error);
				}
				ExternalActionInputColumnOrigin item = new ExternalActionInputColumnOrigin(input.Name, result);
				immutableListBuilder.Add(item);
				result.Accept(sourceColumnOriginSetBuilder);
			}
			DataManager service = Context.GetService<DataManager>();
			Dictionary<string, ColumnOrigin> documentProperties = sourceColumnOriginSetBuilder.AddColumnOriginsForDetectedDocumentProperties(service);
			HashSet<string> invalidReasons = sourceColumnOriginSetBuilder.InvalidReasons;
			if (invalidReasons.Count > 0)
			{
				return InformationFlowVerificationResult.CreateColumnOriginError(invalidReasons);
			}
			ExternalActionColumnOrigin columnOrigin = new ExternalActionColumnOrigin(immutableListBuilder.Build(), documentProperties);
			ColumnOriginSets originSets = sourceColumnOriginSetBuilder.OriginSets;
			SignedExternalAction signedExternalAction = ManagedSignedExternalAction.SignedExternalAction;
			// When a signature exists, the current origin sets are diffed against the sets rebuilt
			// from the signed snapshot's origins. For an unsigned action, the diff is built from
			// the current sets alone.
			InformationFlowDiff informationFlowDiff = ((signedExternalAction != null) ? InformationFlowDiff.Create(SourceColumnOriginSetBuilder.CreateSets(signedExternalAction.SignedExternalActionArchive.SignedExternalActionContent.ExternalActionColumnOrigin), originSets) : InformationFlowDiff.Create(originSets));
			// An unsupported data origin in the diff is reported as its own result kind, not as a
			// normal diff.
			if (informationFlowDiff.ContainsUnsupportedDataOrigin())
			{
				return InformationFlowVerificationResult.CreateUnsupportedDataOrigin(informationFlowDiff);
			}
			return InformationFlowVerificationResult.Create(informationFlowDiff, columnOrigin);
		}

		/// <summary>
		/// Requires that the information flow result allows signing and that a signable snapshot
		/// can be built. Otherwise it throws, logging the consistency details first in the second
		/// case. Every call uses a fresh Guid, so two contents built from the same state still
		/// differ in identity.
		/// </summary>
		private SignedExternalActionContent CreateSignedExternalAction(List<string> rewriteIssues)
		{
			InformationFlowVerificationResult informationFlowVerificationResult = VerifyInformationFlow();
			if (!informationFlowVerificationResult.CanBeSigned())
			{
				throw new InvalidOperationException("Attempt to sign an action that can not be signed.");
			}
			ExternalActionColumnOrigin columnOrigin = informationFlowVerificationResult.ColumnOrigin;
			if (!TryCreateSignable(out var signableExternalAction, out var error))
			{
				log.Error("Attempt to sign an inconsistent action: " + error.Details);
				throw new InvalidOperationException("Attempt to sign an inconsistent action.");
			}
			return new SignedExternalActionContent(Guid.NewGuid(), signableExternalAction, columnOrigin, rewriteIssues);
		}

		/// <summary>
		/// First applies the rewrite for the requested older persistence and file format version
		/// inside a transient transaction. It then builds the signed content from the rewritten
		/// state together with the distinct issues the rewrite collected.
		/// </summary>
		public SignedExternalActionContent CreateSignedExternalActionContent(PersistenceVersionAttribute persistenceVersionAttribute, string fileFormatVersion)
		{
			using (BeginTransientTransaction())
			{
				PersistenceManager.RewriteContext rewriteContext = new PersistenceManager.RewriteContext();
				PersistenceManager.ReWriteForOlderFileVersion(this, persistenceVersionAttribute, fileFormatVersion, rewriteContext);
				return CreateSignedExternalAction(rewriteContext.UniqueRewriteIssues);
			}
		}

		/// <summary>
		/// Snapshots name, description, endpoint, icon type and the inputs' signable form. It fails
		/// with the inputs' consistency error, and a null snapshot, when the inputs cannot be made
		/// signable.
		/// </summary>
		public bool TryCreateSignable(out SignableExternalAction signableExternalAction, out ConsistencyError error)
		{
			if (!Inputs.TryCreateSignable(out var signableInputs, out error))
			{
				signableExternalAction = null;
				return false;
			}
			signableExternalAction = new SignableExternalAction(Name, Description, EndPoint, Icon.Type, signableInputs);
			return true;
		}

		/// <summary>
		/// The archive is created from this action and signed with the trust service's signing
		/// service. Trust is then synced for the signature before the signed action is stored.
		/// Last, the current file format version is recorded as the version the signature is valid
		/// for.
		/// </summary>
		public void Sign(SignatureTrustService trustService)
		{
			SignedExternalActionArchive signedExternalActionArchive = SignedExternalActionArchive.Create(this);
			SignedExternalAction signedExternalAction = new SignedExternalAction(signedExternalActionArchive.CreateSignature(trustService.SigningService), signedExternalActionArchive);
			trustService.SyncTrust(signedExternalAction.SignatureInfo);
			ManagedSignedExternalAction.SignedExternalAction = signedExternalAction;
			validSignatureVersion.Value = FileMetadata.CurrentFileFormatVersion;
		}

		public void Invoke(object valuesForUserPrompts)
		{
			Robustness.ValidateArgumentNotNull("valuesForUserPrompts", valuesForUserPrompts);
			Robustness.ValidateArgumentNotNull("valuesForUserPrompts", Name);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, name);
			SerializeProperty(info, context, description);
			SerializeProperty(info, context, endPoint);
			SerializeReadOnlyProperty(info, context, PropertyNames.Inputs, inputs);
			SerializeReadOnlyProperty(info, context, PropertyNames.Icon, icon);
			SerializeReadOnlyProperty(info, context, PropertyNames.ManagedSignedExternalAction, managedSignedExternalAction);
			// Written only for persistence version 58 or later, mirroring the constructor's read
			// check, so files saved for older versions do not contain a field those readers do not
			// know.
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(58, 0))
			{
				SerializeProperty(info, context, validSignatureVersion);
			}
		}

		/// <summary>
		/// An unsigned action is never trusted. For a signed one, the decision is left to the
		/// signed action using the document's SignatureTrustService.
		/// </summary>
		public bool IsTrusted()
		{
			SignatureTrustService service = Context.GetService<SignatureTrustService>();
			SignedExternalAction signedExternalAction = ManagedSignedExternalAction.SignedExternalAction;
			return signedExternalAction?.IsTrusted(service) ?? false;
		}

		/// <summary>
		/// The inputs append one message per selection problem to the list. An empty list means no
		/// selection problem was found.
		/// </summary>
		private List<string> VerifySelections()
		{
			List<string> list = new List<string>();
			inputs.VerifySelections(list);
			return list;
		}

		/// <summary>
		/// Throws if the action is unsigned or its signature is not trusted. After that, it returns
		/// the first failure found, checked in this order: serialization issues in the trusted
		/// content, consistency with the signed snapshot, removed selections, then information
		/// flow. When all of these pass, the result carries the information flow diff.
		/// </summary>
		public ActionVerificationResult Verify()
		{
			SignedExternalAction signedExternalAction = ManagedSignedExternalAction.SignedExternalAction;
			if (signedExternalAction == null)
			{
				throw new InvalidOperationException("Attempt to verify an external action that has not been signed.");
			}
			SignatureTrustService service = Context.GetService<SignatureTrustService>();
			SignedExternalActionArchive trustedExternalActionArchive = signedExternalAction.GetTrustedExternalActionArchive(service);
			if (trustedExternalActionArchive == null)
			{
				throw new InvalidOperationException("Attempt to verify an external action that is not trusted.");
			}
			SignedExternalActionContent signedExternalActionContent = trustedExternalActionArchive.SignedExternalActionContent;
			if (signedExternalActionContent.HasSerializationIssues)
			{
				return ActionVerificationResult.CreateWithSerializationIssues(signedExternalActionContent.SerializationIssues);
			}
			if (!VerifyConsistency().IsConsistent(out var error))
			{
				if (log.IsWarnEnabled)
				{
					log.WarnFormat("Action \"{0}\" is not consistent. {1}", Name, error.GetLogMessage());
				}
				return ActionVerificationResult.CreateInconsistent(error);
			}
			List<string> list = VerifySelections();
			if (list.Count > 0)
			{
				return ActionVerificationResult.CreateRemovedSelectionError(list);
			}
			if (!VerifyInformationFlow().TryGetDiff(out var result, out var informationFlowError))
			{
				return ActionVerificationResult.CreateInformationFlowVerificationError(informationFlowError);
			}
			return ActionVerificationResult.Create(result);
		}

		/// <summary>
		/// Throws for an unsigned action. If the current state cannot be turned into a signable
		/// snapshot, the result is inconsistent with that single error. Otherwise the current
		/// snapshot is compared with the signed one, using the file format version stored in the
		/// signed archive.
		/// </summary>
		public ConsistencyVerificationResult VerifyConsistency()
		{
			SignedExternalAction signedExternalAction = ManagedSignedExternalAction.SignedExternalAction;
			if (signedExternalAction == null)
			{
				throw new InvalidOperationException("Attempt to verify an external action that has not been signed.");
			}
			SignedExternalActionArchive signedExternalActionArchive = signedExternalAction.SignedExternalActionArchive;
			SignableExternalAction signableExternalAction = signedExternalActionArchive.SignedExternalActionContent.SignableExternalAction;
			if (!TryCreateSignable(out var currentSignableExternalAction, out var error))
			{
				return ConsistencyVerificationResult.CreateInconsistent(new ConsistencyError[1] { error });
			}
			return currentSignableExternalAction.VerifyConsistency(signableExternalAction, signedExternalActionArchive.FileFormatVersion);
		}

		/// <summary>
		/// True when there is at least one input. The collection is copied to a list before the
		/// check.
		/// </summary>
		public bool HasInputs()
		{
			return Enumerable.Any(inputs.ToList());
		}

		/// <summary>
		/// Lowers the recorded signature version to the target format when the current one sits
		/// later in AllValidActionSignatureVersions. Example: with the list [A, B, C], current C
		/// (index 2) and target B (index 1), the value becomes B. If IndexOf reports -1 for a
		/// missing value, as list IndexOf does, then a null or unlisted current version is never
		/// lowered. An unlisted target, however, replaces any listed current version.
		/// </summary>
		public void Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion, PersistenceManager.RewriteContext rewriteContext)
		{
			int currentVersionIndex = FileMetadata.AllValidActionSignatureVersions.IndexOf(ValidSignatureVersion);
			int targetVersionIndex = FileMetadata.AllValidActionSignatureVersions.IndexOf(fileFormatVersion);
			if (currentVersionIndex > targetVersionIndex)
			{
				validSignatureVersion.Value = fileFormatVersion;
			}
		}
	}
}
