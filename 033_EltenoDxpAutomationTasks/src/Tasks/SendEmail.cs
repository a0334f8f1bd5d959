using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml.Serialization;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
	/// <summary>
	/// A task for sending emails.
	/// </summary>
	[EltenoInternal, XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks")]
	public sealed class SendEmail : TaskBase
	{
#pragma warning disable CS1591, SF0122 // XML comments, localize
		private static readonly ILog Log = LogManager.GetLogger(typeof(SendEmail));
#pragma warning restore CS1591, SF0122 // XML comments, localize

		public SendEmail()
			: base(Resources.SendEmailTitle, Resources.SendEmailDescription, false)
		{
			Recipients = new List<string>();
			RecipientsCc = new List<string>();
			RecipientsBcc = new List<string>();
			Links = new List<Link>();
			Attachments = new List<Attachment>();
		}

		/// <summary>
		/// Gets or sets the recipients.
		/// </summary>
		/// <value>The recjipients.</value>
		public List<string> Recipients { get; set; }

		/// <summary>
		/// Gets or sets the CC recipients.
		/// </summary>
		/// <value>The recjipients.</value>
		public List<string> RecipientsCc { get; set; }

		/// <summary>
		/// Gets or sets the BCC recipients.
		/// </summary>
		/// <value>The recjipients.</value>
		public List<string> RecipientsBcc { get; set; }

		/// <summary>
		/// Gets or sets the sender e-mail.
		/// </summary>
		/// <value>The sender e-mail.</value>
		public string From { get; set; }

		/// <summary>
		/// Gets or sets the subject.
		/// </summary>
		/// <value>The subject.</value>
		public string Subject { get; set; }

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; set; }

		/// <summary>
		/// Gets a collection of <see cref="Link"/> to include in the message.
		/// </summary>
		/// <value>The links.</value>
		public List<Link> Links { get; set; }

		/// <summary>
		/// Gets a collection of <see cref="Attachment"/> to attach to the message.
		/// </summary>
		/// <value>The attachments.</value>
		[XmlArrayItem(typeof(AnalysisAttachment))]
		[XmlArrayItem(typeof(ImageAttachment))]
		[XmlArrayItem(typeof(FileAttachment))]
		public List<Attachment> Attachments { get; private set; }

		/// <inheritdoc/>
		protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
		{
			try
			{
				Robustness.ValidateArgumentNotNull("this.Recipients", Recipients);
				Robustness.ValidateArgumentNotNull("this.RecipientsCc", RecipientsCc);
				Robustness.ValidateArgumentNotNull("this.RecipientsBcc", RecipientsBcc);
				Robustness.ValidateArgumentNotNull("this.Links", Links);
				Robustness.ValidateArgumentNotNull("this.Attachments", Attachments);

				// Disposing this closes every attachment stream and deletes the files marked for
				// deletion, including the temporary analysis copy. It runs on success, on every
				// early return and when an exception is thrown, so those files are removed whether
				// or not the mail was sent.
				using (AttachmentsInfo mailAttachmentsInfo = new AttachmentsInfo())
				{
					List<ImageAttachment> imageAttachments = new List<ImageAttachment>();
					List<FileAttachment> fileAttachments = new List<FileAttachment>();

					Log.Debug("Validate input and parameters");
					TaskExecutionStatus taskExecutionStatus = ValidateInputAndParameters(context, out string smtpHost, out string fromAddress, out string analysisAttachmentFileNameWithExtension, imageAttachments, fileAttachments);

					if (taskExecutionStatus != null)
					{
						return taskExecutionStatus;
					}

					Log.Debug("Create attachments");
					taskExecutionStatus = CreateAttachments(context, analysisAttachmentFileNameWithExtension, imageAttachments, fileAttachments, mailAttachmentsInfo);

					if (taskExecutionStatus != null)
					{
						return taskExecutionStatus;
					}

					Log.Debug("Build message body.");
					string messageBody = BuildMessageBody(context, mailAttachmentsInfo);

					taskExecutionStatus = SendTheMail(context, smtpHost, fromAddress, messageBody, mailAttachmentsInfo);

					if (taskExecutionStatus != null)
					{
						return taskExecutionStatus;
					}
				}

				return new TaskExecutionStatus(true);
			}
			catch (ProgressCanceledException) // Rethrow exception as is and let call framework handle it.
			{
				throw;
			}
			catch (Exception exception)
			{
				return new TaskExecutionStatus(exception);
			}
		}

		/// <inheritdoc/>
		protected override void CloneFieldsToCore(Task memberWiseClone)
		{
			base.CloneFieldsToCore(memberWiseClone);

			SendEmail copy = memberWiseClone.As<SendEmail>();

			// Attachments and links are mutable, so each one is cloned; otherwise the copy and the
			// original would share the same objects.
			copy.Attachments = copy.Attachments.ConvertAll(o => o.Clone());
			copy.Links = copy.Links.ConvertAll(o => o.Clone());
		}

		private TaskExecutionStatus ValidateInputAndParameters(TaskExecutionContext context, out string smtpHost, out string fromAddress, out string analysisAttachmentFileNameWithExtension, List<ImageAttachment> imageAttachments, List<FileAttachment> fileAttachments)
		{
			// An empty value tells CreateAttachments that no analysis copy is to be saved.
			analysisAttachmentFileNameWithExtension = string.Empty;

			// Read settings from global preferences but give priority to the settings provided in the task.
			smtpHost = context.GetPreference("Elteno.Automation.SendMail.SMTPHost", null);
			fromAddress = From;
			// A From value that is blank or only whitespace falls back to the global preference. A
			// non-blank value in the task always wins.
			if (string.IsNullOrWhiteSpace(fromAddress))
			{
				fromAddress = context.GetPreference("Elteno.Automation.SendMail.FromAddress", null);
			}

			if (string.IsNullOrEmpty(smtpHost))
			{
				return new TaskExecutionStatus(false, Resources.MissingMailHostSetting);
			}

			if (string.IsNullOrEmpty(fromAddress))
			{
				return new TaskExecutionStatus(false, Resources.MissingMailFromAddress);
			}

			// Links, images and the analysis copy all need an open document. File attachments
			// alone do not.
			if ((Links.Count > 0 || Attachments.Any(a => a is ImageAttachment || a is AnalysisAttachment)) && context.Application.Document == null)
			{
				return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
			}

			// Validate attachments
			foreach (Attachment attachment in Attachments)
			{
				if (attachment is ImageAttachment mailImageAttachment)
				{
					imageAttachments.Add(mailImageAttachment);
				}
				else if (attachment is FileAttachment mailFileAttachment)
				{
					fileAttachments.Add(mailFileAttachment);
					// CreateAttachments expands tags on FilePath again rather than using this
					// checked path, so both expansions need to give the same file.
					string filePath = context.ExpandTags(mailFileAttachment.FilePath);

					if (!Common.TrySplitOutputPathIntoDirectoryAndFileWithCheck(filePath, out string directory, out string file, out string errorMessage, true, true, true))
					{
						return new TaskExecutionStatus(false, errorMessage);
					}

					filePath = Path.Combine(directory, file);

					if (!File.Exists(filePath))
					{
						return new TaskExecutionStatus(false, Localization.FormatInvariant("The file '{0}' to attach to the email do not exist.", filePath));
					}

					// If delete attachment check that we can delete the file at its path when attachment is created. Better do this check now to throw exception before
					// sending task starts executing.
					if (mailFileAttachment.DeleteAfterSend)
					{
						// This is checked here so a file that cannot be deleted fails the task
						// before any attachment is created or anything is sent.
						TaskExecutionContext.ValidateDeleteFileInPath(filePath);
					}
				}
				else if (attachment is AnalysisAttachment)
				{
					// When no open document path is found, the analysis attachment is left out
					// without an error. A name like "Sales" gets ".dxp" added and becomes
					// "Sales.dxp".
					if (Common.TryGetOpenDocumentFolderAndFileName(context.Application, Common.AcceptedDocumentTypes.All, out _, out string analysisFileName))
					{
						if (!string.Equals(Path.GetExtension(analysisFileName), ".DXP", StringComparison.OrdinalIgnoreCase))
						{
							analysisFileName += ".dxp";
						}

						// Found path to open document, postpone actual file name until we know for sure we have to save it.
						analysisAttachmentFileNameWithExtension = analysisFileName;
					}
				}
				else
				{
					// An unknown subclass throws here, and ExecuteCore reports it as a failed
					// status.
					throw new NotImplementedException("Unknown email attachment type: " + attachment.GetType());
				}
			}

			return null;
		}

		private static TaskExecutionStatus CreateAttachments(TaskExecutionContext context, string analysisAttachmentFileNameWithExtension, List<ImageAttachment> imageAttachments, List<FileAttachment> fileAttachments, AttachmentsInfo attachmentsInfo)
		{
			// Add analysis attachment, this must done first to ensure it's the first attachment added.
			if (!string.IsNullOrEmpty(analysisAttachmentFileNameWithExtension))
			{
				string analysisSavedTempProductId = ProductConstants.GetTempFileName("ASe");

				// Make sure embedded local data is saved in the dxp
				DataSaveSettings dataSaveSettings = context.Application.Document.Data.SaveSettings;
				// The document's own EmbedAllSourceData value is remembered so the finally block
				// can restore it. Forcing it on is only meant to affect the temporary copy, not
				// the open analysis.
				bool prevEmbedAllSourceData = dataSaveSettings.EmbedAllSourceData;
				try
				{
					dataSaveSettings.EmbedAllSourceData = true;

					// Save an embedded analysis to a temporary file to use as attachment.
					DocumentSaveSettings documentSaveSettings = new DocumentSaveSettings();
					Log.DebugFormat("Saving embedded analysis {0} using temp file {1}", analysisAttachmentFileNameWithExtension, analysisSavedTempProductId);
					context.Application.SaveCopy(analysisSavedTempProductId, documentSaveSettings);
					// Passing true marks the temporary copy for deletion when the attachments are
					// disposed. The mail shows it under the analysis name, not the temp name.
					attachmentsInfo.AddFileAttachment(analysisSavedTempProductId, analysisAttachmentFileNameWithExtension, true);
				}
				catch (Exception ex)
				{
					return new TaskExecutionStatus(false, "Failed to save analysis to attach to email." + ex);
				}
				finally
				{
					dataSaveSettings.EmbedAllSourceData = prevEmbedAllSourceData;
				}
			}

			Log.DebugFormat(CultureInfo.InvariantCulture, "Adding image attachments {0}.", imageAttachments.Count);
			foreach (ImageAttachment mailImageAttachment in imageAttachments)
			{
				Guid attachmentVisualizationId = mailImageAttachment.VisualizationId;

				if (!Common.TryGetVisualFromDocument(context.Application.Document, attachmentVisualizationId, out Visual visual))
				{
					return new TaskExecutionStatus(false, Localization.Format(Resources.VisualizationNotLoadedError, mailImageAttachment.VisualizationId));
				}

				// Each side is kept at 20 pixels or more, so a width of 0 renders as 20. The
				// clamped value is written back to the task's attachment settings.
				mailImageAttachment.Height = Math.Max(mailImageAttachment.Height, 20);
				mailImageAttachment.Width = Math.Max(mailImageAttachment.Width, 20);

				using (SfBitmap bitmap = new SfBitmap(mailImageAttachment.Width, mailImageAttachment.Height))
				{
					using (SfGraphics graphics = SfGraphics.FromImage(bitmap))
					{
						// The render size is taken from the bitmap so the visual fills exactly the
						// clamped Width by Height.
						RenderResultSettings renderResultSettings = new RenderResultSettings(new System.Drawing.Size(bitmap.Width, bitmap.Height));
						VisualRenderSettings visualRenderSettings = new VisualRenderSettings()
						{
							ShowTitle = mailImageAttachment.HideTitleFromImage ? Visibility.Hidden : Visibility.Inherit
						};

						using (SfImage image = visual.RenderSync(renderResultSettings, visualRenderSettings).AsInternalImage())
						{
							// If rendering gives no image, the bitmap is still attached, but it
							// stays blank.
							if (image != null)
							{
								graphics.DrawImage(image, System.Drawing.Point.Empty);
							}
						}
					}

					try
					{
						Stream pictureStream = new ChunkedMemoryStream();
						bitmap.Save(pictureStream, AttachmentsInfo.EmbeddedImageFormat);
						// The stream is rewound so the mail writer reads the PNG from its first
						// byte and not from the end left by Save.
						pictureStream.Seek(0, SeekOrigin.Begin);

						// The content id is the visual id, an "@", and a new 32-digit hex Guid. It
						// is unique even when the same visual is attached twice, and the body's
						// "cid:" reference has to match it exactly.
						attachmentsInfo.AddImageAttachment(
							pictureStream,
							InternalIOUtilities.SanitizeFileName(visual.Title + "." + AttachmentsInfo.EmbeddedImageFormat.ToString().ToLowerInvariant(), 0),
							visual.Id + "@" + Guid.NewGuid().ToString("N"),
							mailImageAttachment.AddVisualizationTitleAsText,
							mailImageAttachment.ExtraNewLineAboveImages);
					}
					catch (Exception exception)
					{
						Log.Error(Localization.FormatInvariant("Failed to attach visual {0} to email.", visual.Title), exception);
						throw;
					}
				}
			}

			foreach (FileAttachment mailFileAttachment in fileAttachments)
			{
				string attachmentTitle = context.ExpandTags(mailFileAttachment.Title);
				string filePath = context.ExpandTags(mailFileAttachment.FilePath);

				// The title gets the file's extension whenever the two differ ignoring case.
				// "Report" with "a.csv" becomes "Report.csv", and "Report.txt" with "a.csv"
				// becomes "Report.txt.csv".
				if (!string.Equals(Path.GetExtension(filePath), Path.GetExtension(attachmentTitle), StringComparison.OrdinalIgnoreCase))
				{
					// Make sure the attachment title (after expanded tags) has the same extension as the path.
					attachmentTitle += Path.GetExtension(filePath);
				}

				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(CultureInfo.InvariantCulture, "Adding file attachment {0} from '{1}'.", attachmentTitle, filePath);
				}

				attachmentsInfo.AddFileAttachment(filePath, attachmentTitle, mailFileAttachment.DeleteAfterSend);
			}

			return null;
		}

		private string BuildMessageBody(TaskExecutionContext context, AttachmentsInfo attachmentsInfo)
		{
			StringBuilder messageBodyBuilder = new StringBuilder();

			string messageText = context.ExpandTags(Message);
			// The text is HTML-encoded before newlines are replaced, so the inserted <br/> tags
			// stay markup and are not escaped.
			messageText = HttpUtility.HtmlEncode(messageText);
			// Environment.NewLine is replaced first, so on Windows "\r\n" becomes one <br/>. The
			// single "\n" and "\r" passes would otherwise turn it into two.
			messageText = messageText.ReplaceOrdinal(Environment.NewLine, "<br/>");
			messageText = messageText.ReplaceOrdinal("\n", "<br/>");
			messageText = messageText.ReplaceOrdinal("\r", "<br/>");

			messageBodyBuilder.Append(messageText);

			foreach (Link link in Links)
			{
				string linkUrl;
				// Links only work for a document opened from the library. Without a library folder
				// this throws, ExecuteCore turns that into a failed status, and no mail is sent.
				Common.TryGetOpenDocumentFolderAndFileName(context.Application, Common.AcceptedDocumentTypes.OpenedFromLibrary, out string libraryFolder, out string documentTitle);
				if (libraryFolder == null)
				{
					throw new FileNotFoundException(Resources.NoDocumentOpenCreateLink);
				}

				switch (link.LinkTarget)
				{
					case Link.Target.Library:
						linkUrl = context.CreateLibraryLink(context.Application, libraryFolder, documentTitle);
						break;
					case Link.Target.WebPlayer:
						try
						{
							linkUrl = context.CreateWebPlayerLibraryLink(context.Application, libraryFolder, documentTitle);
						}
						catch (ArgumentException ex)
						{
							Log.Warn("Failed to read Web Player url from preferences.", ex);
							// A Web Player link whose URL cannot be built is left out. The mail is
							// still sent with the other links.
							continue;
						}

						break;
					default:
						throw new EnumNotImplementedException<Link.Target>(link.LinkTarget);
				}

				string linkText = context.ExpandTags(link.LinkText);
				// An empty text after tag expansion falls back to the URL, as the LinkText remarks
				// describe.
				if (string.IsNullOrEmpty(linkText))
				{
					linkText = linkUrl;
				}

				messageBodyBuilder.Append("<br>");
				messageBodyBuilder.AppendFormat("<a href=\"{0}\">{1}</a>", linkUrl, HttpUtility.HtmlEncode(linkText));
			}

			// Images appear in the body in the same order they were added to the attachment list.
			// Plain file attachments add nothing to the body.
			foreach (AttachmentsInfo.AttachmentInfo attachment in attachmentsInfo.Attachments)
			{
				if (attachment.AttachmentType == AttachmentsInfo.AttachmentInfo.Type.EmbeddedImage)
				{
					for (int i = 0; i < attachment.ExtraNewLineAboveImages; i++)
					{
						messageBodyBuilder.Append("<br/>");
					}

					// Add values from ImageAttachment
					string attachmentTitle = HttpUtility.HtmlEncode(attachment.DisplayTitle);
					// The bold title line is written only when the encoded title is non-empty and
					// the attachment asks for it. The blank lines above it are added either way.
					if (!string.IsNullOrEmpty(attachmentTitle) && attachment.AddVisualizationTitleAsText)
					{
						messageBodyBuilder.Append("<br/>");
						messageBodyBuilder.AppendFormat("<b>{0}:</b>", attachmentTitle);
					}

					messageBodyBuilder.Append("<br/>");
					messageBodyBuilder.AppendFormat("<img src=\"cid:{0}\" alt=\"{1}\"/ title=\"{1}\"/ >", attachment.ContentId, attachmentTitle);
				}
			}

			return messageBodyBuilder.ToString();
		}

		private TaskExecutionStatus SendTheMail(TaskExecutionContext context, string smtpHost, string fromAddress, string messageBody, AttachmentsInfo attachmentsInfo)
		{
			MailMessage mailMessage = new MailMessage
			{
				From = new MailAddress(fromAddress)
			};

			foreach (string recipient in Recipients)
			{
				// Blank entries are skipped. An address that MailAddress cannot parse throws, and
				// that is reported as a failed task status by ExecuteCore.
				if (!string.IsNullOrWhiteSpace(recipient))
				{
					mailMessage.To.Add(new MailAddress(recipient));
				}
			}

			foreach (string recipientCc in RecipientsCc)
			{
				if (!string.IsNullOrWhiteSpace(recipientCc))
				{
					mailMessage.CC.Add(new MailAddress(recipientCc));
				}
			}

			foreach (string recipientBcc in RecipientsBcc)
			{
				if (!string.IsNullOrWhiteSpace(recipientBcc))
				{
					mailMessage.Bcc.Add(new MailAddress(recipientBcc));
				}
			}

			mailMessage.Subject = context.ExpandTags(Subject);

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat(CultureInfo.InvariantCulture, "Send email using {0}, to {1} (CC {2}, BCC {3}, from {4}, attachments {5}, body {6}", smtpHost, mailMessage.To, mailMessage.CC, mailMessage.Bcc, fromAddress, attachmentsInfo.Attachments.Count, messageBody);
			}

			AlternateView htmlView = AlternateView.CreateAlternateViewFromString(messageBody, Encoding.UTF8, "text/plain");
			mailMessage.AlternateViews.Add(htmlView);

			AlternateView htmlAlternateView = AlternateView.CreateAlternateViewFromString(messageBody, Encoding.UTF8, "text/html");
			mailMessage.AlternateViews.Add(htmlAlternateView);

			foreach (AttachmentsInfo.AttachmentInfo attachment in attachmentsInfo.Attachments)
			{
				// Embedded images are linked resources of the HTML view so "cid:" references
				// resolve. Everything else becomes a regular attachment using the stream opened
				// earlier.
				if (attachment.AttachmentType == AttachmentsInfo.AttachmentInfo.Type.EmbeddedImage)
				{
					LinkedResource linkedResource = new LinkedResource(attachment.AttachmentStream, attachment.ContentType)
					{
						ContentId = attachment.ContentId
					};

					htmlAlternateView.LinkedResources.Add(linkedResource);
				}
				else
				{
					System.Net.Mail.Attachment messageAttachment = new System.Net.Mail.Attachment(attachment.AttachmentStream, attachment.ContentType);
					mailMessage.Attachments.Add(messageAttachment);
				}
			}

			// Use previously found stream with attachment to add attachment to email. Note that it can be any stream dependent on the type of attachment.
			try
			{
				SmtpSettings smtpSettings = TaskConfigurationGroup.Instance.SmtpSettings;

				using (SmtpClient client = new SmtpClient())
				{
					client.Host = smtpHost;
					// The port is set only when it is configured above zero. Otherwise SmtpClient
					// keeps its own default port.
					if (smtpSettings != null && smtpSettings.Port > 0)
					{
						client.Port = smtpSettings.Port;
					}

					if (smtpSettings != null)
					{
						if (Log.IsDebugEnabled)
						{
							// The certificate details are formatted only for the debug log. The
							// password itself is never logged, only "*****" when one is set.
							string clientCertificate = smtpSettings.Certificates.UseCertificates ? Localization.FormatInvariant("{0}, {1}, {2}", smtpSettings.Certificates.StoreLocation, smtpSettings.Certificates.StoreName, smtpSettings.Certificates.SerialNumber) : string.Empty;

							Log.DebugFormat(CultureInfo.InvariantCulture, "Send email settings: port {0}, timeout {1}, useTls {2}, Authentication[Windows {3}, username {4} ({5})], Cerificate[use {6}, {7}]",
								smtpSettings.Port, smtpSettings.TimeoutSeconds, smtpSettings.UseTls, smtpSettings.Authentication.UseWindowsAuthentication, smtpSettings.Authentication.Username, string.IsNullOrEmpty(smtpSettings.Authentication.Password) ? string.Empty : "*****", smtpSettings.Certificates.UseCertificates, clientCertificate);
						}

						// The setting is in seconds, while SmtpClient.Timeout is in milliseconds.
						// For example, 30 seconds becomes 30000.
						client.Timeout = smtpSettings.TimeoutSeconds * 1000;
						client.EnableSsl = smtpSettings.UseTls;
						if (smtpSettings.Authentication.Credentials != null)
						{
							client.Credentials = (System.Net.ICredentialsByHost)smtpSettings.Authentication.Credentials;
						}

						if (smtpSettings.Certificates.UseCertificates)
						{
							X509CertificateInformation cert = new X509CertificateInformation(smtpSettings.Certificates.StoreName, smtpSettings.Certificates.StoreLocation, smtpSettings.Certificates.SerialNumber);
							X509Certificate2 certificiate = cert.GetCertificate();

							// A configured certificate that cannot be found stops the send. The
							// exception is caught below and returned as a failed status.
							if (certificiate == null)
							{
								Log.Error(Localization.Format("The email could not be sent.\n The certificate in location '{0}', in store '{1}' with serial number '{2}' could not be found.", smtpSettings.Certificates.StoreLocation, smtpSettings.Certificates.StoreName, smtpSettings.Certificates.SerialNumber));
								throw new AuthenticationException("The email could not be sent.\n The certificate could not be found.");
							}

							client.ClientCertificates.Add(certificiate);
						}
					}

					Log.DebugFormat("Send email start using settings port {0}, timeout {1}ms, ssl {2}.", client.Port, client.Timeout, client.EnableSsl);

					client.Send(mailMessage);
				}

				Log.Debug("Send email done.");
			}
			catch (Exception ex)
			{
				Log.Error("Failed to send mail.", ex);
				// Any failure while configuring the client or sending it ends up here. It is
				// returned as a failed status, not rethrown.
				return new TaskExecutionStatus(false, Localization.FormatInvariant("Failed to send email using SMTP server '{0}' from '{1}' to '{2}'.\nReason: {3}", smtpHost, fromAddress, mailMessage.To, ex));
			}

			return null;
		}

		/// <summary>
		/// Contains information about a link in an e-mail.
		/// </summary>
		[EltenoInternal, XmlType("SendEmailLink")]
		public sealed class Link : ICloneable
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="Link"/> class.
			/// </summary>
			/// <param name="target">The type of the link target.</param>
			/// <param name="linkText">The link text.</param>
			public Link(Target target, string linkText)
				: this()
			{
				LinkTarget = target;
				LinkText = linkText;
			}

			private Link()
			{
			}

			/// <summary>
			/// Gets the type of the link target.
			/// </summary>
			/// <value>The type of the link target.</value>
			public Target LinkTarget { get; set; }

			/// <summary>
			/// Gets the link text.
			/// </summary>
			/// <value>The link text.</value>
			/// <remarks>
			/// If this property is <see langword="null"/> or an empty string the link will act as the link text.
			/// </remarks>
			public string LinkText { get; set; }

			/// <summary>
			/// Make a MemberWise clone of this object.
			/// </summary>
			internal Link Clone()
			{
				return (Link)MemberwiseClone();
			}

			object ICloneable.Clone()
			{
				return Clone();
			}

			/// <summary>
			/// The supported link targets.
			/// </summary>
			[EltenoInternal, XmlType("LinkTarget")]
			public enum Target
			{
				/// <summary>
				/// Link to document in library.
				/// </summary>
				Library,

				/// <summary>
				/// Link to current document in library in WebPlayer.
				/// </summary>
				[XmlEnum("Webplayer")]
				WebPlayer,
			}
		}

		/// <summary>
		/// Contains information about an attachment to an e-mail.
		/// </summary>
		[EltenoInternal, XmlType("SendEmailAttachment")]
		public abstract class Attachment : ICloneable
		{
			/// <summary>
			/// Make a MemberWise clone of this object.
			/// </summary>
			internal Attachment Clone()
			{
				return (Attachment)MemberwiseClone();
			}

			object ICloneable.Clone()
			{
				return Clone();
			}
		}

		/// <summary>
		/// Contains information about attachment with a saved analysis.
		/// </summary>
		[EltenoInternal, XmlType("SendEmailAnalysisAttachment")]
		public sealed class AnalysisAttachment : Attachment
		{
		}

		/// <summary>
		/// Contains information about image attachment of a visualization.
		/// </summary>
		[EltenoInternal, XmlType("SendEmailImageAttachment")]
		public sealed class ImageAttachment : Attachment
		{
			/// <summary>
			/// Gets or sets a value indicating whether to hide the title from the embedded image.
			/// </summary>
			/// <value><c>True</c> to hide the title from the embedded. Default is <c>false</c>.</value>
			public bool HideTitleFromImage { get; set; }

			/// <summary>
			/// Gets or sets the number of extra new line entries to insert above images in the email body. 
			/// </summary>
			public int ExtraNewLineAboveImages { get; set; }

			/// <summary>
			/// Use to determine to render the visualization while keeping the aspect ratio. Only used by the UI.
			/// </summary>
			[field: OptionalField]
			public bool MaintainAspectRatioInUi { get; set; }

			/// <summary>
			/// Gets or sets the id of the visualization in the document.
			/// </summary>
			public Guid VisualizationId { get; set; } = Guid.Empty;

			/// <summary>
			/// Gets or sets the width of the image attached to the email.
			/// </summary>
			public int Width { get; set; } = 400;

			/// <summary>
			/// Gets or sets the height of the image attached to the email.
			/// </summary>
			public int Height { get; set; } = 300;

			/// <summary>
			/// Gets or sets a value indicating whether the visualization title should be added as text above the image, in the email body.
			/// </summary>
			public bool AddVisualizationTitleAsText { get; set; } = true;
		}

		/// <summary>
		/// Contains information about file attachment.
		/// </summary>
		[EltenoInternal, XmlType("SendEmailFileAttachment")]
		public sealed class FileAttachment : Attachment
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="FileAttachment"/> class.
			/// </summary>
			/// <param name="filePath">The path to file to attach.</param>
			/// <param name="deleteAfterSend">A value indicating whether the attachment should be deleted after the email is send.</param>
			/// <param name="title">The title of the attachment</param>
			public FileAttachment(string filePath, string title, bool deleteAfterSend)
			{
				FilePath = filePath;
				Title = title;
				DeleteAfterSend = deleteAfterSend;
			}

			private FileAttachment()
			{
			}

			/// <summary>
			/// Gets or sets the file path.
			/// </summary>
			/// <value>The path to the file to attach.</value>
			public string FilePath { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether to delete the attachment after it has been send.
			/// </summary>
			/// <value><c>true</c> if the attachment should be deleted after the email is send; otherwise, <c>false</c>.</value>
			public bool DeleteAfterSend { get; set; }

			/// <summary>
			/// Gets or sets the title of the attachment in the email.
			/// </summary>
			public string Title { get; set; }

			/// <summary>
			/// Format a ToolTip for the current index of an attachment list.
			/// </summary>
			public string FormatToolTip()
			{
				// When DeleteAfterSend is set, the tooltip includes the delete notice between the
				// title and the path.
				if (!DeleteAfterSend)
				{
					return Localization.FormatInvariant("{0}\n{1}", Title, FilePath);
				}

				return Localization.FormatInvariant("{0}\n{1}\n{2}", Title, Resources.SendEmailDeleteAttachmentAfterSend, FilePath);
			}

			///<inheritdoc/>
			public override string ToString()
			{
				return Title + (DeleteAfterSend ? Localization.FormatInvariant("  ({0})", Resources.SendEmailDeleteAttachmentAfterSend) : string.Empty);
			}
		}

		/// <summary>
		/// Contains information about file attachment used while composing an email.
		/// </summary>
		private class AttachmentsInfo : IDisposable
		{
			public static SfImageFormat EmbeddedImageFormat { get; } = SfImageFormat.Png;

			/// <summary>
			/// Gets a list with information about attachments.
			/// </summary>
			public List<AttachmentInfo> Attachments => _attachments;

			/// <summary>
			/// Add a file to the list of attachments.
			/// </summary>
			public void AddFileAttachment(string filePath, string attachmentNameWithExtension, bool deleteAfterSend)
			{
				// The file is opened at once and stays open until Dispose. A path to delete is
				// kept only when deleteAfterSend is true.
				_attachments.Add(new AttachmentInfo(File.OpenRead(filePath), attachmentNameWithExtension, deleteAfterSend ? filePath : null));
			}

			/// <summary>
			/// Adds a visualization image attachment to the list of attachments.
			/// </summary>
			public void AddImageAttachment(Stream attachmentStream, string attachmentNameWithExtension, string contentId, bool addVisualizationTitleAsText, int extraNewLineAboveImages)
			{
				_attachments.Add(new AttachmentInfo(attachmentStream, attachmentNameWithExtension, contentId, addVisualizationTitleAsText, extraNewLineAboveImages));
			}

			/// <inheritdoc/>
			public void Dispose()
			{
				foreach (AttachmentInfo attachment in _attachments)
				{
					attachment.Dispose();
				}
			}

			private readonly List<AttachmentInfo> _attachments = new List<AttachmentInfo>();

			internal class AttachmentInfo : IDisposable
			{
				public AttachmentInfo(Stream attachmentStream, string attachmentNameWithExtension, string filePathToDeleteToDelete)
					: this(attachmentStream, attachmentNameWithExtension, Type.Attachment)
				{
					FilePathToDelete = filePathToDeleteToDelete;
				}

				public AttachmentInfo(Stream attachmentStream, string fileNameWithExtension, string contentId, bool addVisualizationTitleAsText, int extraNewLineAboveImages)
					: this(attachmentStream, fileNameWithExtension, Type.EmbeddedImage)
				{
					ContentId = contentId;
					AddVisualizationTitleAsText = addVisualizationTitleAsText;
					ExtraNewLineAboveImages = extraNewLineAboveImages;
				}

				/// <summary>
				/// Only embedded images set this; for file attachments it keeps its default of true
				/// and is never read.
				/// </summary>
				public bool AddVisualizationTitleAsText { get; } = true;

				private AttachmentInfo(Stream attachmentStream, string fileNameWithExtension, Type attachmentType)
				{
					Robustness.ValidateArgumentNotNull(nameof(attachmentStream), attachmentStream);
					Robustness.ValidateArgumentNotNull(nameof(fileNameWithExtension), fileNameWithExtension);

					AttachmentType = attachmentType;
					AttachmentStream = attachmentStream;

					// The display title drops the extension and is used for the image's alt and
					// title text in the body.
					DisplayTitle = Path.GetFileNameWithoutExtension(fileNameWithExtension);
					ContentType = CreateContentType(ContentTypes.Resolve(fileNameWithExtension));
					// Setting Name gives the attachment its file name in the mail.
					ContentType.Name = fileNameWithExtension;
				}

				public enum Type
				{
					Attachment,
					EmbeddedImage
				}
				public Type AttachmentType { get; }

				public Stream AttachmentStream { get; private set; }

				public string ContentId { get; }
				public ContentType ContentType { get; }
				public string DisplayTitle { get; }
				private string FilePathToDelete { get; }

				public int ExtraNewLineAboveImages { get; }

				public void Dispose()
				{
					// The stream reference is cleared so a second Dispose does not dispose it
					// again.
					if (AttachmentStream != null)
					{
						AttachmentStream.Dispose();
						AttachmentStream = null;
					}

					if (!string.IsNullOrEmpty(FilePathToDelete))
					{
						Log.DebugFormat("Deleting temporary attachment path '{0}' for {1}.", FilePathToDelete, DisplayTitle);
						InternalIOUtilities.TryDeleteFile(FilePathToDelete, true);
					}
				}

				private static ContentType CreateContentType(string mimeType)
				{
					// An empty or unparsable MIME type falls back to ContentType's default instead
					// of failing the attachment.
					if (string.IsNullOrEmpty(mimeType))
					{
						return new ContentType();
					}

					try
					{
						return new ContentType(mimeType);
					}
					catch (Exception exception)
					{
						Log.Warn("Could not content type for mime type " + mimeType, exception);
					}

					return new ContentType();
				}
			}
		}
	}
}
