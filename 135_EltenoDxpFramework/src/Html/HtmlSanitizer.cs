using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using HtmlAgilityPack;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Html
{
	using FilterCollection = Dictionary<string, string[]>;

	internal sealed class HtmlSanitizer 
	{
		private const int PassCount = 10;

		private static readonly FilterCollection AllowedElements = new FilterCollection
		{
			{ "a",					new[] { "class","id","dir","lang","href","title","target" }},
			{ "abbr",				new[] { "style","class","id","dir","lang" }},
			{ "acronym",			new[] { "style","class","id","dir","lang" }},
			{ "b",					new[] { "style","class","id","dir","lang" }},
			{ "blockquote",			new[] { "style","class","id","dir","lang","dir","lang" }},
			{ "br",					new[] { "style","class","id","dir" }},
			{ "col",				new[] { "style","class","width","span","bgcolor" }},
			{ "colgroup",			new[] { "span","bgcolor" }},
			{ "cite",				new[] { "style","class","id","dir","lang" }},
			{ "code",				new[] { "style","class","id","dir","lang" }},
			{ "del",				new[] { "style","class","id","dir","lang" }},
			{ "dl",					new[] { "style","class","id","dir","lang" }},
			{ "dt",					new[] { "style","class","id","dir","lang" }},
			{ "dd",					new[] { "style","class","id","dir","lang" }},
			{ "div",				new[] { "style","class","id","dir","lang","align" }},
			{ "dir",				new[] { "style","class","id","dir","lang","align" }},
			{ "em",					new[] { "style","class","id","dir","lang" }},
			{ "font",				new[] { "style","class","id","dir","lang","color","face","size" }},
			{ "h1",					new[] { "style","class","id","dir","lang","align" }},
			{ "h2",					new[] { "style","class","id","dir","lang","align" }},
			{ "h3",					new[] { "style","class","id","dir","lang","align" }},
			{ "h4",					new[] { "style","class","id","dir","lang","align" }},
			{ "h5",					new[] { "style","class","id","dir","lang","align" }},
			{ "h6",					new[] { "style","class","id","dir","lang","align" }},
			{ "hr",					new[] { "style","class","id","dir","align","noshade","size","width" }},
			{ "i",					new[] { "style","class","id","dir","lang" }},
			{ "img",				new[] { "style","class","id","dir","lang","src","height","width","title","hspace","vspace","border" }},
			{ "ins",				new[] { "style","class","id","dir","lang" }},
			{ "label",				new[] { "style","class","id","dir","lang" }},
			{ "li",					new[] { "style","class","id","dir","lang" }},
			{ "ol",					new[] { "style","class","id","dir","lang","type" }},
			{ "p",					new[] { "style","class","id","dir","lang","align" }},
			{ "pre",				new[] { "style","class","id","dir","lang" }},
			{ "q",					new[] { "style","class","id","dir","lang","cite" }},
			{ "span",				new[] { "style","class","id","dir","lang" }},
			{ "eltenocontrol",	new[] { "id" }}, // To support rendering header/footer.
			{ "strike",				new[] { "style","class","id","dir","lang" }},
			{ "strong",				new[] { "style","class","id","dir","lang" }},
			{ "table",				new[] { "style","class","id","dir","lang", "cellspacing","cellpadding","border","bordercolor","width","rules","frame","align","bgcolor" }},
			{ "tbody",				new[] { "style","class","id","dir","lang" }},
			{ "td",					new[] { "style","class","id","dir","lang","colspan","rowspan","align","valign","width","height","bgcolor" }},
			{ "tfoot",				new[] { "style","class","id","dir","lang" }},
			{ "th",					new[] { "style","class","id","dir","lang","scope","bgcolor" }},
			{ "thead",				new[] { "style","class","id","dir","lang" }},
			{ "tr",					new[] { "style","class","id","dir","lang","bgcolor" }},
			{ "u",					new[] { "style","class","id","dir","lang" }},
			{ "ul",					new[] { "style","class","id","dir","lang","type" }}
		};

		private static readonly HashSet<string> IntermediaryElements = new HashSet<string>
		{
			"o:p", // Element inserted by Word to produce nicely formatted paragraphs.
			"html",
			"body"
		};

		public static bool IsSvg(Stream htmlStream)
		{
			// The stream is always read as UTF-8, whatever encoding the content itself declares.
			var doc = new HtmlDocument() { OptionDefaultStreamEncoding = Encoding.UTF8 };
			doc.Load(htmlStream, Encoding.UTF8);
			// Only direct svg children of body are counted. A document without a body returns
			// false.
			var svgs = doc.DocumentNode.SelectSingleNode("//body")?.SelectNodes("svg");
			// Exactly one svg is required. Zero or several give false.
			return svgs?.Count == 1;
		}

		public static HtmlSanitationResult SanitizeHtml(string source, IEnumerable<KeyValuePair<string, string>> imgSrcMap = null)
		{
			// Null and empty input return an empty result with no messages, without parsing
			// anything.
			if (string.IsNullOrEmpty(source))
			{
				return new HtmlSanitationResult(string.Empty, new HtmlSanitationMessage[0]);
			}

			var result = source;
			var messages = new List<HtmlSanitationMessage>();
			var sourceImageSrcMap = CreateImageSourceMap(imgSrcMap);

			// Each pass runs on the previous pass's output. Sanitizing can expose new content, for
			// example when children of a removed intermediary element move up a level, so a single
			// pass is not enough.
			for (int i = PassCount; i > 0; i--)
			{
				// Messages from every pass are collected, including the last pass that changes
				// nothing. A problem that is still present on the final pass is therefore reported
				// again.
				HtmlSanitationResult passResult = SinglePassSanitizeHtml(result, sourceImageSrcMap);

				if (passResult.HasMessages)
				{
					messages.AddRange(passResult.GetMessages());
				}

				// The input has settled once a pass returns it unchanged. Case is ignored, so a
				// pass that only changes letter case still counts as settled.
				if (string.Compare(result, passResult.SanitizedHtml, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					return new HtmlSanitationResult(passResult.SanitizedHtml, messages);
				}

				result = passResult.SanitizedHtml;
			}

			// After PassCount passes with changes on every pass, the whole input is refused. The
			// caller gets an empty string and only the MalformedHtml message, and messages from
			// earlier passes are dropped.
			return new HtmlSanitationResult(string.Empty, new[] { HtmlSanitationMessage.MalformedHtml() });
		}

		private static ImmutableDictionary<string, string> CreateImageSourceMap(IEnumerable<KeyValuePair<string, string>> imgSrcMap)
		{
			var imgSrcMapBuilder = ImmutableDictionary.CreateBuilder<string, string>();
			if (imgSrcMap != null)
			{
				foreach (var v in imgSrcMap)
				{
					imgSrcMapBuilder[v.Key] = v.Value;
					// Each stored value is also mapped to itself. A src that an earlier pass
					// already replaced is then still accepted on the next pass, instead of failing
					// the file-name check.
					imgSrcMapBuilder[v.Value] = v.Value; // Allow for paths as values to support retry when paths already has been replaced. 
				}
			}

			return imgSrcMapBuilder.ToImmutable();
		}

		private static HtmlSanitationResult SinglePassSanitizeHtml(string source, ImmutableDictionary<string, string> imgSrcMap)
		{
			var messages = new List<HtmlSanitationMessage>();
			// "<%" and "%>" are encoded before parsing so they come out as text and can never form
			// a server-tag block. For example, "<%= x %>" becomes "&lt;%= x %&gt;".
			source = source.ReplaceOrdinal("<%", HttpUtility.HtmlEncode("<%")).ReplaceOrdinal("%>", HttpUtility.HtmlEncode("%>"));
			var document = CreateHtmlDocument(source);
			var rootNode = document.DocumentNode;

			// Elements are filtered first, so attribute validation below only visits nodes that
			// survived.
			FilterElementsInSubtree(rootNode, messages);

			foreach (var error in document.ParseErrors)
			{
				messages.Add(HtmlSanitationMessage.ParseError(error));
			}
			var nodesToRemove = new List<HtmlNode>();
			foreach (var node in rootNode.DescendantsAndSelf())
			{
				// The attributes are copied to an array because attribute.Remove changes the
				// collection while it is being walked.
				foreach (var attribute in node.Attributes.ToArray())
				{
					var message = ValidateAttribute(node, attribute, imgSrcMap);
					if (message != null)
					{
						messages.Add(message);
						attribute.Remove();
					}
				}

				// An img whose src was just removed, or never had one, is dropped. It is collected
				// here and removed after the loop, because removing it while DescendantsAndSelf is
				// enumerating would disturb that walk.
				if(node.Name.Equals("img", StringComparison.OrdinalIgnoreCase) && !node.Attributes.Contains("src"))
				{
					nodesToRemove.Add(node);
				}
			}

			foreach (var node in nodesToRemove)
			{
				node.Remove();
			}

			// Output keeps its original case, so an emptied EltenoControl element is written back
			// in self-closing form. For example, "<EltenoControl id=\"x\"></EltenoControl>"
			// becomes "<EltenoControl id=\"x\" />".
			return new HtmlSanitationResult(rootNode.InnerHtml.ReplaceOrdinal("\"></EltenoControl>", "\" />"), messages);
		}

		private static HtmlDocument CreateHtmlDocument(string sourceHtml)
		{
			var doc = new HtmlDocument
			{
				OptionFixNestedTags = true,
				OptionAutoCloseOnEnd = false,
				OptionDefaultStreamEncoding = Encoding.UTF8,
				OptionOutputOriginalCase = true,
				GlobalAttributeValueQuote = AttributeValueQuote.DoubleQuote
			};
			doc.LoadHtml(sourceHtml);

			// Remove all attributes in code nodes because they break indentation of code snippets.
			string[] codeNodeAllowedAttributes = AllowedElements["code"];
			foreach (var node in doc.DocumentNode.DescendantsAndSelf())
			{
				if (node.Name == "code")
				{
					foreach (var attribute in node.Attributes.ToArray())
					{
						if (!codeNodeAllowedAttributes.Contains(attribute.Name))
						{
							attribute.Remove();
						}
					}

					// Decoding and then re-encoding turns nested markup inside code into plain
					// text and normalizes entities. Both "<b>" and "&lt;b&gt;" end up as
					// "&lt;b&gt;", and repeating this on a later pass gives the same result.
					node.InnerHtml = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(node.InnerHtml));
				}
			}

			return doc;
		}

		private static void FilterElementsInSubtree(HtmlNode subTreeRootNode, List<HtmlSanitationMessage> messages)
		{
			bool elementAllowed = true;
			// Nodes that are not elements, including the document root, keep elementAllowed true.
			// Their children are filtered and the node itself stays.
			bool elementIntermediary = true; // All nodes except elements are allowed to be intermediary to be recursed through.
			if (subTreeRootNode.NodeType == HtmlNodeType.Text)
			{
				// Decoding and then encoding text gives a fixed point. Already-encoded text is not
				// double-encoded on later passes, so the pass loop can settle.
				subTreeRootNode.InnerHtml = HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(subTreeRootNode.InnerText));
			}
			else if (subTreeRootNode.NodeType == HtmlNodeType.Comment)
			{
				// Remove comment nodes since comments tend to confuse the JS engine. One such example is visible in the
				// Page Designer when trying to open the Find/Replace dialog where a script error is created due to a comment.
				elementAllowed = false;
			}
			else if (subTreeRootNode.NodeType == HtmlNodeType.Element)
			{
				string elementName = subTreeRootNode.Name;
				elementAllowed = AllowedElements.ContainsKey(elementName);
				elementIntermediary = IntermediaryElements.Contains(elementName);
			}

			// A disallowed element that is not intermediary is not recursed into. It is removed
			// together with its whole subtree.
			if ((elementAllowed || elementIntermediary) && subTreeRootNode.HasChildNodes)
			{
				// Walk backwards through child nodes since they will be removed in loop.
				for (var i = subTreeRootNode.ChildNodes.Count - 1; i >= 0; --i)
				{
					FilterElementsInSubtree(subTreeRootNode.ChildNodes[i], messages);
				}
			}

			// Perform removal of element/intermediary and children after recursive call to be sure that all children
			// has been removed and can be moved to new parent.
			var parent = subTreeRootNode.ParentNode;
			// Allowed nodes stay where they are. Only disallowed ones are unwrapped or removed
			// below.
			if (elementAllowed)
			{
				return;
			}

			if (elementIntermediary)
			{
				// Copy children before this node to the right.
				for (var i = subTreeRootNode.ChildNodes.Count - 1; i >= 0; --i)
				{
					var child = subTreeRootNode.ChildNodes[i];
					parent.InsertAfter(child, subTreeRootNode);
				}
			}
			
			// Only removed elements produce a message. Comments are removed silently.
			if (subTreeRootNode.NodeType == HtmlNodeType.Element)
			{
				messages.Add(HtmlSanitationMessage.InvalidElement(subTreeRootNode));
			}
			parent.RemoveChild(subTreeRootNode);
		}

		private static HtmlSanitationMessage ValidateAttribute(HtmlNode node, HtmlAttribute attribute, ImmutableDictionary<string, string> imgSrcMap)
		{
			string attributeName = attribute.Name;
			string attributeValue = attribute.Value;

			// An element name missing from AllowedElements leaves allowedAttributes null, so every
			// attribute on that element is rejected.
			AllowedElements.TryGetValue(node.Name, out var allowedAttributes);

			if (allowedAttributes == null || !allowedAttributes.Contains(attributeName))
			{
				return HtmlSanitationMessage.InvalidAttribute(attribute, Framework.Properties.Resources.HtmlSanitationMessageInvalidAttributeInElement, attributeName, node.Name);
			}

			if ("src".Equals(attributeName, StringComparison.OrdinalIgnoreCase))
			{
				if (!TryValidateImgSrcAttribute(attributeValue, imgSrcMap, out var safeSrc))
				{
					return HtmlSanitationMessage.InvalidAttribute(attribute, Framework.Properties.Resources.HtmlSanitationMessageInvalidAttributeValue, attributeName, attributeValue);
				}
				else
				{
					attribute.Value = safeSrc;
				}
			}
			else if ("style".Equals(attributeName, StringComparison.OrdinalIgnoreCase))
			{
				return ValidateStyleAttributeValue(attribute);
			}
			else if ("href".Equals(attributeName, StringComparison.OrdinalIgnoreCase))
			{
				string error = null;
				// An absolute URI must also pass WebLink.Validate. If it fails that check, its
				// error text is used in the message below.
				if (Uri.TryCreate(attributeValue, UriKind.Absolute, out var uri) && Utilities.WebLink.Validate(uri, out error))
				{
					return null;
				}

				// "#name" links are accepted only when the fragment uses the plain attribute
				// character set, with no parentheses or spaces.
				if (attributeValue.StartsWith("#", StringComparison.OrdinalIgnoreCase) && ValidateAttributeValue(attributeValue.Substring(1), null))
				{
					// Link referring to element in the layout
					return null;
				}

				return HtmlSanitationMessage.InvalidAttribute(attribute, error ?? Framework.Properties.Resources.HtmlSanitationMessageHrefUriIsNotWellFormed, attributeName, attributeValue);
			}
			else if (!ValidateAttributeValue(attributeValue, null, false))
			{
				return HtmlSanitationMessage.InvalidAttribute(attribute, Framework.Properties.Resources.HtmlSanitationMessageInvalidAttributeValue, attributeName, attributeValue);
			}

			return null;
		}

		private static HtmlSanitationMessage ValidateStyleAttributeValue(HtmlAttribute attribute)
		{
			// Empty declarations are skipped, so "color:red;;" is rebuilt as "color: red". A
			// declaration without a colon rejects the whole style attribute and leaves its value
			// unchanged.
			var declarationsText = attribute.Value.Split(';').Where(decl => !string.IsNullOrEmpty(decl));
			var sb = new StringBuilder();
			var firstAppend = true;

			foreach (var declarationText in declarationsText)
			{
				var separatorIndex = declarationText.IndexOfOrdinal(':');
				if (separatorIndex < 0)
				{
					return HtmlSanitationMessage.InvalidAttribute(attribute, Framework.Properties.Resources.HtmlSanitationMessageInvalidStyleDeclaration, declarationText);
				}
				var propertyName = declarationText.Substring(0, separatorIndex).Trim();
				var propertyValue = declarationText.Substring(separatorIndex + 1).Trim();

				// Remove all Word Style properties (mso-xxx). Cannot find any specific info that styles like this are harmfull
				// but without permitting any mso properties, is much easier to handle that permitting various harmless ones.
				if (!propertyName.StartsWith("mso-", StringComparison.OrdinalIgnoreCase))
				{
					if (!IsValidCssName(propertyName))
					{
						return HtmlSanitationMessage.InvalidAttribute(attribute, Framework.Properties.Resources.HtmlSanitationMessageInvalidStylePropertyName, propertyName);
					}

					// "!" is allowed for "!important", and colour function calls are allowed
					// inside values.
					if (!ValidateAttributeValue(propertyValue, "!", true))
					{
						return HtmlSanitationMessage.InvalidAttribute(attribute, Framework.Properties.Resources.HtmlSanitationMessageInvalidStylePropertyValue, propertyValue);
					}

					if (!firstAppend)
					{
						sb.Append("; ");
					}
					else
					{
						firstAppend = false;
					}

					sb.Append(propertyName);
					sb.Append(": ");
					sb.Append(propertyValue);
				}
			}

			// Declarations that pass are rebuilt as "name: value" joined by "; ". For example,
			// "COLOR:red;mso-x:1" becomes "COLOR: red".
			attribute.Value = sb.ToString();
			return null;
		}

		private static bool IsValidCssName(string name)
		{
			foreach (var c in name)
			{
				if (!char.IsLetterOrDigit(c) && !(c == '-' || c == '_'))
				return false;
			}
			return true;
		}

		private static bool ValidateAttributeValue(string value, string additionalAllowedChars = null, bool allowRgbCalls = false)
		{
			// Spaces and parentheses are not in this set. They are handled below and are only
			// accepted as separators or as a colour call.
			bool AllowedChar(char c) => char.IsLetterOrDigit(c) || "#-.,'`/%_".ContainsOrdinal(c) || additionalAllowedChars != null && additionalAllowedChars.ContainsOrdinal(c);
			int currentFunctionStart = 0;
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];

				if (!AllowedChar(c))
				{
					if (c == ' ')
					{
						// A space starts a new token. The function name is taken from the last
						// space up to "(".
						currentFunctionStart = i + 1;
					}
					else if (c == '(' && allowRgbCalls)
					{
						// There's a call, e.g. rgb(100, 40, 20). Get function name and param count.
						var functionName = value.Substring(currentFunctionStart, i - currentFunctionStart).Trim().ToLowerInvariant();
						// Every colour function has three integer channels, and rgba and hsla add
						// one alpha value. Only digits, spaces, commas and dots may appear inside
						// the parentheses.
						var paramCount = 3;
						var hasAlpha = 0;
						switch (functionName)
						{
							case "rgba":
							case "hsla":
								hasAlpha = 1;
								break;

							case "rgb":
							case "hsl":
								break;

							default:
								return false;
						}

						i += 1; // Skip (
						var parametersStart = i;
						string parametersText = string.Empty;
						bool foundParametersEnd = false;
						for (; i < value.Length && !foundParametersEnd; i++)
						{
							c = value[i];
							if (c == ')')
							{
								foundParametersEnd = true;
								parametersText = value.Substring(parametersStart, i - parametersStart);
								break;
							}
							else if (!(char.IsNumber(c) || " ,.".ContainsOrdinal(c)))
							{
								return false;
							}
						}

						if (!foundParametersEnd)
						{
							return false;
						}

						var rgbParams = parametersText.Split(',').Select(p => p.Trim()).ToArray();

						if (rgbParams.Length != paramCount + hasAlpha)
						{
							return false;
						}

						for (int paramIndex = 0; paramIndex < paramCount; ++paramIndex)
						{
							var param = rgbParams[paramIndex];

							// Channels must be whole numbers from 0 to 255. For example, "rgb(10,
							// 20, 30)" passes, while "rgb(10.5, 0, 0)" and "rgb(256, 0, 0)" fail.
							if (param.ContainsOrdinal("."))
							{
								return false;
							}

							if (!int.TryParse(rgbParams[paramIndex], out int paramvalue) || paramvalue < 0 || paramvalue > 255)
							{
								return false;
							}
						}

						if (hasAlpha == 1)
						{
							string alpha = rgbParams[3];

							if (alpha.Count(ch => ch == '.') > 1)
							{
								return false;
							}

							// Alpha is read with the invariant culture and must lie between 0 and
							// 1. For example, "rgba(0, 0, 0, 0.5)" passes and "rgba(0, 0, 0, 1.5)"
							// fails.
							if (!double.TryParse(alpha, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double alphaVal) || alphaVal < 0 || alphaVal > 1)
							{
								return false;
							}
						}
					}
					else
					{
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// "MS Word generates new media IDs every time an image is pasted into the Properties Panel HTML editor. Thus
		///  there is no point in repeatedly trying to upload them to server, and we generate a new URL when image is
		///  converted to an attachment. However, external images are requested by the client, and therefore the server
		///  must create and store attachments based on src URL, so that upon getting a GET request for <img src="..">
		///  the corresponding URL source can be provided."
		/// 
		/// Code from Sensitive Data Filter. "the URL does not contain the background server IP so we have to get the
		///  attachment by the source directly. The source is based on the webplayer URL and not that of the background server.
		///  the src can be a call to the webserver that will generate the attachment (only used in the EditableText property panel)
		///  or it can be a source URL which then came from a pasted attachment."
		/// 
		/// I.e. images in the HTML must be processed and external URLs translated into attachments before HTML is
		/// serialized to be sent to server.
		/// </summary>
		private static bool TryValidateImgSrcAttribute(string src, ImmutableDictionary<string, string> imgSrcMap, out string safeSrc)
		{
			bool ValidFileSuffix()
			{
				if (src.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
					return true;
				if (src.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
					return true;

				return false;
			}

			safeSrc = src;

			// A mapped source is accepted as-is and replaced with its mapped value. The file-name
			// rules below apply only to unmapped sources.
			if (imgSrcMap.TryGetValue(src, out var mappedSrc))
			{
				safeSrc = mappedSrc;
				return true;
			}
			else if (!(ValidFileSuffix() && src.Length == "12345678-1234-1234-1234-123456789012".Length))
			{
				return false;
			}

			// The first 32 characters must be hexadecimal digits.
			for (int i = 0; i < 32; i++)
				if (!"abcdef0123456789ABCDEF".ContainsOrdinal(src[i]))
					return false;

			return true;
		}
	}
}
