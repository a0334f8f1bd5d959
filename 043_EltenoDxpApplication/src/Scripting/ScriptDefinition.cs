/*
 * An immutable script definition holding a name, description, code, language, parameters and a
 * transaction flag, plus a trust approval made of a code hash and approval stamps. New instances
 * come from Create, from the With* and edit helpers, from XML through the internal constructor, or
 * from binary serialization. Each of these paths ends in a ScriptTrustApproval. Write and the XML
 * constructor use the same element layout, and GetObjectData and the serialization constructor use
 * the same keys. Equals and GetHashCode compare the full XML text, stamps included. IsEquivalentTo
 * and GetEquivalenceHashCode compare only the content fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Framework.DocumentModel;
using static Elteno.Dxp.Framework.Library.LibraryEntry;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.ScriptTrust;

namespace Elteno.Dxp.Application.Scripting
{
    [Serializable]
    [NotPersisted]
    [ApiVersion("3.3.0")]
    [Immutable]
    public sealed class ScriptDefinition : ISerializable, IApprovedScriptTrustIdentity, IScriptTrustIdentity
    {
        /// <summary>
        /// Not readonly because the serialization constructor assigns it in a post-deserialization
        /// callback. Until that callback runs, Hash and every approval member see no value.
        /// </summary>
        private ScriptTrustApproval trustApproval;

        private readonly string description;
        private readonly ScriptLanguage language;
        private readonly string name;
        private readonly ScriptParameterCollection parameters;
        private readonly string scriptCode;
        private readonly bool wrapInTransaction;


        /// <summary>
        /// Bundles the hash and stamps into a ScriptTrustApproval and forwards it to the validating
        /// constructor.
        /// </summary>
        private ScriptDefinition(string name, string description, string scriptCode, ScriptLanguage language, ScriptParameterCollection parameters, bool wrapInTransaction, string hash, string approvalStamp, ImmutableList<string> additionalApprovalStamps)
            : this(name, description, scriptCode, language, parameters, wrapInTransaction, new ScriptTrustApproval(hash, approvalStamp, additionalApprovalStamps))
        {
        }


        /// <summary>
        /// Only the name is checked here; the other arguments are stored as given.
        /// </summary>
        private ScriptDefinition(string name, string description, string scriptCode, ScriptLanguage language, ScriptParameterCollection parameters, bool wrapInTransaction, ScriptTrustApproval trustApproval)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(name), name);
            // Any forbidden character anywhere in the name makes LastIndexOfAny return its
            // position, which fails the check. A name without any of them gives -1 and passes.
            if (name.LastIndexOfAny(Limitations.ForbiddenTitleCharacters.ToCharArray()) > -1)
            {
                throw ExceptionHelper.Argument("Invalid script name. The characters '{0}' are not allowed.", Limitations.ForbiddenTitleCharacters);
            }

            this.name = name;
            this.description = description;
            this.scriptCode = scriptCode;
            this.language = language;
            this.parameters = parameters;
            this.wrapInTransaction = wrapInTransaction;
            this.trustApproval = trustApproval;
        }


        [DoNotUseOutsideAssembly]
        internal ScriptDefinition(XmlElement xmlElement)
        {
            Robustness.ValidateArgumentNotNull(nameof(xmlElement), xmlElement);
            name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));

            string languageName = xmlElement.GetAttribute("LanguageName");
            string languageVersion = xmlElement.GetAttribute("LanguageVersion");
            // The language is resolved from the stored name and version pair, as written by Write.
            language = ScriptLanguage.GetInstance(languageName, languageVersion);

            string wrapScript = xmlElement.GetAttribute("WrapScript");
            // A missing or empty WrapScript attribute means true. Otherwise XmlConvert.ToBoolean
            // accepts "true", "false", "1" or "0" and throws FormatException for anything else.
            wrapInTransaction = string.IsNullOrEmpty(wrapScript) || XmlConvert.ToBoolean(wrapScript);

            // A missing Description element gives an empty string rather than null.
            XmlElement descriptionElement = xmlElement.SelectSingleNode("Description") as XmlElement;
            if (descriptionElement != null)
            {
                description = XmlStringConvert.Decode(descriptionElement.InnerText);
            }
            else
            {
                description = string.Empty;
            }



            List<ScriptParameter> parameters = new List<ScriptParameter>();

            // Only ScriptParameter elements under Parameters are read, in document order. If there
            // are none, the collection is empty.
            XmlNodeList parametersList = xmlElement.SelectNodes("Parameters/ScriptParameter");
            if (parametersList != null)
            {
                foreach (XmlElement parameterElement in parametersList)
                {
                    parameters.Add(new ScriptParameter(parameterElement));
                }
            }
            this.parameters = new ScriptParameterCollection(parameters);

            // A missing ScriptCode element gives empty code, and the hash below is then computed
            // from that empty string.
            XmlElement scriptCodeElement = xmlElement.SelectSingleNode("ScriptCode") as XmlElement;
            if (scriptCodeElement != null)
            {
                scriptCode = XmlStringConvert.Decode(scriptCodeElement.InnerText);
            }
            else
            {
                scriptCode = string.Empty;
            }

            // The hash is always recomputed from the decoded code and never read from the XML. It
            // must therefore come after scriptCode is assigned.
            string hash = HashComputer.Compute(scriptCode);

            XmlElement approvalStampElement = xmlElement.SelectSingleNode("ApprovalStamp") as XmlElement;
            string approvalStamp;
            if (approvalStampElement != null)
            {
                // The stored stamp is passed through a conversion that takes the code, name,
                // language display string and script-authoring function. That is why it runs only
                // after those fields are set. A missing element gives an empty stamp.
                approvalStamp = ApprovalStamp.TryConvertApprovalBasedOnSha1(XmlStringConvert.Decode(approvalStampElement.InnerText), this.scriptCode, this.name, this.language.GetDisplayString(), CustomLicense.Functions.AuthorScripts);
            }
            else
            {
                approvalStamp = string.Empty;
            }

            List<string> additionalApprovalStamps = new List<string>();
            // Each additional stamp is decoded and converted the same way as the main stamp,
            // keeping its order.
            XmlNodeList additionalApprovalStampList = xmlElement.SelectNodes("AdditionalApprovalStamps/ApprovalStamp");
            if (additionalApprovalStampList != null)
            {
                foreach (XmlElement additionalApprovalStampElement in additionalApprovalStampList)
                {
                    string decodedStamp = XmlStringConvert.Decode(additionalApprovalStampElement.InnerText);
                    string converted = ApprovalStamp.TryConvertApprovalBasedOnSha1(decodedStamp, this.scriptCode, this.name, this.language.GetDisplayString(), CustomLicense.Functions.AuthorScripts);
                    additionalApprovalStamps.Add(converted);
                }
            }
            ImmutableList<string> additionalApprovalStampsCollection = new ImmutableList<string>(additionalApprovalStamps);

            trustApproval = new ScriptTrustApproval(hash, approvalStamp, additionalApprovalStampsCollection);
        }



        // Constructor used for serialization.
        private ScriptDefinition(SerializationInfo info, StreamingContext context)
        {
            // Keys read here must match those written in ISerializable.GetObjectData; the hash is
            // not among them.
            name = info.GetString("Name");
            description = info.GetString("Description");
            scriptCode = info.GetString("ScriptCode");

            string languageName = info.GetString("LanguageName");
            string languageVersion = info.GetString("LanguageVersion");
            language = ScriptLanguage.GetInstance(languageName, languageVersion);

            parameters = (ScriptParameterCollection)info.GetValue("Parameters", typeof(ScriptParameterCollection));

            string approvalStamp = info.GetString("ApprovalStamp");

            ImmutableList<string> additionalApprovalStamps = (ImmutableList<string>)info.GetValue("AdditionalApprovalStamps", typeof(ImmutableList<string>));

            wrapInTransaction = info.GetBoolean("WrapScript");


            // The hash and trust approval are built only after the whole graph is deserialized.
            // Code that reads Hash or the approval members before then finds trustApproval unset.
            DeserializationContext.AddPostDeserializationCallback(context, () =>
            {
                string hash = HashComputer.Compute(scriptCode);
                trustApproval = new ScriptTrustApproval(hash, approvalStamp, additionalApprovalStamps);
            });
        }

        #region Public properties

        /// <summary>
        /// Gets the description of this script.
        /// </summary>
        public string Description
        {
            [ApiVersion("3.3.0")]
            get { return description; }
        }

        /// <summary>
        /// Gets the name of this script.
        /// </summary>
        public string Name
        {
            [ApiVersion("3.3.0")]
            get { return name; }
        }

        /// <summary>
        /// Gets a collection of the parameters used by this script.
        /// </summary>
        public ScriptParameterCollection Parameters
        {
            [ApiVersion("3.3.0")]
            get { return parameters; }
        }

        /// <summary>
        /// Gets the source code of this script.
        /// </summary>
        public string ScriptCode
        {
            [ApiVersion("3.3.0")]
            get { return scriptCode; }
        }

        /// <summary>
        /// Gets whether the script should be wrapped in a transaction or not.
        /// If the items in the script will modify the document, the script will perform poorly without a transaction.
        /// </summary>
        public bool WrapInTransaction
        {
            [ApiVersion("7.5.0")]
            get { return wrapInTransaction; }
        }

        #endregion

        #region internal properties

        /// <summary>
        /// Comes from the approval, which holds the hash computed from the current code.
        /// </summary>
        internal string Hash
        {
            get { return trustApproval.Hash; }
        }

        /// <summary>
        /// Gets the script language that should be used for this script.
        /// </summary>
        public ScriptLanguage Language
        {
            [ApiVersion("7.11.0")]
            get { return language; }
        }

        #endregion

        #region IApprovedScriptTrustIdentity Members

        string IScriptTrustIdentity.LanguageName
        {
            // Trust checks see the language's display string. The XML and serialization use the
            // separate Language and Version values.
            get { return language.GetDisplayString(); }
        }

        #endregion

        #region private methods

        /// <summary>
        /// The hash is not written because both readers recompute it from ScriptCode.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", name);
            info.AddValue("Description", description);
            info.AddValue("ScriptCode", scriptCode);
            info.AddValue("LanguageName", language.Language);
            info.AddValue("LanguageVersion", language.Version);
            info.AddValue("Parameters", parameters, typeof(ScriptParameterCollection));
            info.AddValue("WrapScript", wrapInTransaction);
            info.AddValue("ApprovalStamp", trustApproval.ApprovalStamp);
            info.AddValue("AdditionalApprovalStamps", trustApproval.AdditionalApprovalStamps);
        }



        #endregion

        #region internal API

        /// <summary>
        /// Public creation always makes a fresh approval stamp from the code hash and starts with
        /// no additional stamps.
        /// </summary>
        [ApiVersion("12.0.0")]
        public static ScriptDefinition Create(string name, string description, string scriptCode, ScriptLanguage language,
            ScriptParameterCollection parameters,
            bool wrapInTransaction)
        {
            return Create(name, description, scriptCode, language, parameters, true, wrapInTransaction);
        }
        [ApiVersion("12.0.0")]
        public ScriptDefinition WithName(string name)
        {
            return Create(name, this.description, this.scriptCode, this.language, this.parameters, true, this.wrapInTransaction);
        }

        [ApiVersion("12.0.0")]
        public ScriptDefinition WithDescription(string description)
        {
            return Create(this.name, description, this.scriptCode, this.language, this.parameters, true, this.wrapInTransaction);
        }
        [ApiVersion("12.0.0")]
        public ScriptDefinition WithScriptCode(string scriptCode)
        {
            return Create(this.name, this.description, scriptCode, this.language, this.parameters, true, this.wrapInTransaction);
        }

        [ApiVersion("12.0.0")]
        public ScriptDefinition WithLanguage(ScriptLanguage language)
        {
            return Create(this.name, this.description, this.scriptCode, language, this.parameters, true, this.wrapInTransaction);
        }

        [ApiVersion("12.0.0")]
        public ScriptDefinition WithParameters(ScriptParameterCollection parameters)
        {
            return Create(this.name, this.description, this.scriptCode, this.language, parameters, true, this.wrapInTransaction);
        }

        [ApiVersion("12.0.0")]
        public ScriptDefinition WithWrapInTransaction(bool wrapInTransaction)
        {
            return Create(this.name, this.description, this.scriptCode, this.language, this.parameters, true, wrapInTransaction);
        }

        /// <summary>
        /// Checks run in this order: name not null or empty, no forbidden characters, IronPython
        /// parameter names, JavaScript parameter names, then JavaScript parameter types. The first
        /// failure throws ArgumentException. When createApprovalStamp is false, the main stamp is
        /// empty.
        /// </summary>
        internal static ScriptDefinition Create(string name, string description, string scriptCode, ScriptLanguage language, ScriptParameterCollection parameters, bool createApprovalStamp, bool wrapInTransaction)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString(nameof(name), name);
            if (name.LastIndexOfAny(Limitations.ForbiddenTitleCharacters.ToCharArray()) > -1)
            {
                throw ExceptionHelper.Argument("Invalid script name. The characters '{0}' are not allowed.", Limitations.ForbiddenTitleCharacters);
            }

            if (language.IsSameLanguageAs(ScriptLanguage.DefaultIronPythonVersion))
            {
                // The message lists every invalid name, joined by commas. With parameters "a",
                // "1x" and "b c", both "1x" and "b c" are listed if the validator rejects them.
                if (parameters.Any(p => !ScriptParameterNameValidator.IsPythonParameterNameValid(p.Name)))
                {
                    throw ExceptionHelper.Argument("Parameters {0} have invalid names for IronPython",
                        string.Join(",", parameters.Where(p => !ScriptParameterNameValidator.IsPythonParameterNameValid(p.Name)).Select(p => p.Name)));
                }
            }

            if (language.IsSameLanguageAs(ScriptLanguage.JavaScript))
            {
                if (parameters.Any(p => !ScriptParameterNameValidator.IsJavaScriptParameterNameValid(p.Name)))
                {
                    throw ExceptionHelper.Argument("Parameters {0} have invalid names for JavaScript",
                        string.Join(",", parameters.Where(p => !ScriptParameterNameValidator.IsJavaScriptParameterNameValid(p.Name)).Select(p => p.Name)));
                }
            }

            if (language.IsSameLanguageAs(ScriptLanguage.JavaScript))
            {
                // For JavaScript, every parameter must be of type String. A script with parameters
                // x as String and y of any other type fails, naming only y.
                if (parameters.Any(p => p.Type != ScriptParameterType.String))
                {
                    throw ExceptionHelper.Argument("Parameters {0} do not have valid types. JavaScript scripts can only have ScriptParameterType.String typed parameters",
                        string.Join(", ", parameters.Where(p => p.Type != ScriptParameterType.String).Select(p => p.Name)));
                }
            }            

            // The stamp is derived from the code hash, so two definitions with identical code get
            // stamps from the same hash.
            string hash = HashComputer.Compute(scriptCode);
            string approvalStamp = createApprovalStamp ? ApprovalStamp.Create(hash) : string.Empty;
            ImmutableList<string> additionalApprovalStamps = new ImmutableList<string>(Array.Empty<string>());

            return new ScriptDefinition(name, description, scriptCode, language, parameters, wrapInTransaction, hash, approvalStamp, additionalApprovalStamps);
        }

        /// <summary>
        /// Keeps all content and the existing stamps, and adds the approval that
        /// WithAdditionalApproval creates.
        /// </summary>
        internal ScriptDefinition CreateNewWithAdditionalApproval()
        {
            return new ScriptDefinition(this.name, this.Description, this.scriptCode, this.language, this.parameters, this.wrapInTransaction, trustApproval.WithAdditionalApproval());
        }

        /// <summary>
        /// Returns this same instance, typed as its approval interface.
        /// </summary>
        internal IApprovedScriptTrustIdentity AsScript()
        {
            return this;
        }

        /// <summary>
        /// Determines whether the specified <see cref="ScriptDefinition"/> object is equal to this <see cref="ScriptDefinition"/> object
        /// </summary>
        /// <param name="obj">The <see cref="ScriptDefinition"/> to compare with the current object.</param>
        /// <returns>True if the specified <see cref="ScriptDefinition"/> is equal to the current <see cref="ScriptDefinition"/>; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Equality is either the same reference or identical XML text. The XML includes both
            // the main and additional approval stamps, so two definitions with the same content
            // but different stamps are not equal. Each call serializes both sides.
            ScriptDefinition scriptObj = obj as ScriptDefinition;
            if (scriptObj == null)
            {
                return false;
            }
            return ReferenceEquals(this, scriptObj) || scriptObj.WriteXmlToString() == this.WriteXmlToString();
        }

        /// <summary>
        /// Returns a hash code for the <see cref="ScriptDefinition"/> object.
        /// </summary>
        /// <returns>A 32-bit signed integer hash code.</returns>
        public override int GetHashCode()
        {
            // Built from the same XML string as Equals, so equal definitions always get the same
            // hash code.
            return WriteXmlToString().GetHashCodeOrdinal();
        }

        [ApiVersion("12.0.0")]
        public bool IsEquivalentTo(ScriptDefinition other)
        {
            // Compares content only; hash and stamps are ignored. Strings use ordinal comparison.
            // A null argument throws NullReferenceException when other.Name is read.
            return this.Name.EqualsOrdinal(other.Name) &&
                   this.Description.EqualsOrdinal(other.Description) &&
                   this.ScriptCode.EqualsOrdinal(other.ScriptCode) &&
                   this.Language.Equals(other.Language) &&
                   this.Parameters.Equals(other.Parameters) &&
                   this.WrapInTransaction == other.WrapInTransaction;
        }

        internal int GetEquivalenceHashCode()
        {
            // Hashes the same six fields that IsEquivalentTo compares, so equivalent definitions
            // get equal codes.
            return (
                Name.GetHashCodeOrdinal(),
                Description.GetHashCodeOrdinal(),
                ScriptCode.GetHashCodeOrdinal(),
                Language,
                Parameters,
                WrapInTransaction
            ).GetHashCode();

        }

        [DoNotUseOutsideAssembly]
        internal void Write(XmlWriter xmlWriter)
        {
            // The layout must stay in step with the XML constructor: attributes Name,
            // LanguageName, LanguageVersion and WrapScript, then elements Description, Parameters,
            // ScriptCode, ApprovalStamp and AdditionalApprovalStamps.
            xmlWriter.WriteStartElement("ScriptDefinition");
            xmlWriter.WriteAttributeString("Name", XmlStringConvert.Encode(name));
            xmlWriter.WriteAttributeString("LanguageName", language.Language);
            xmlWriter.WriteAttributeString("LanguageVersion", language.Version);
            // XmlConvert writes "true" or "false", which the XML constructor reads back with
            // XmlConvert.ToBoolean.
            xmlWriter.WriteAttributeString("WrapScript", XmlConvert.ToString(wrapInTransaction));
            xmlWriter.WriteElementString("Description", XmlStringConvert.Encode(description));

            xmlWriter.WriteStartElement("Parameters");
            foreach (var parameter in parameters)
            {
                parameter.Write(xmlWriter);
            }
            xmlWriter.WriteEndElement();

            // Text values go through XmlStringConvert.Encode here and Decode on read, so the two
            // must stay paired.
            xmlWriter.WriteElementString("ScriptCode", XmlStringConvert.Encode(scriptCode));

            // An empty main stamp is still written as an element, so the reader gets an empty
            // string back.
            xmlWriter.WriteElementString("ApprovalStamp", XmlStringConvert.Encode(trustApproval.ApprovalStamp));

            xmlWriter.WriteStartElement("AdditionalApprovalStamps");
            foreach (string additionalApprovalStamp in trustApproval.AdditionalApprovalStamps)
            {
                xmlWriter.WriteElementString("ApprovalStamp", XmlStringConvert.Encode(additionalApprovalStamp));
            }
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        [DoNotUseOutsideAssembly]
        internal void WriteAsXmlDocument(Stream stream)
        {
            // Indenting applies only to stream output. WriteXmlToString uses default settings, so
            // equality compares unindented text.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter writer = XmlWriter.Create(stream, settings);
            WriteXmlDoc(writer);
        }

        [DoNotUseOutsideAssembly]
        internal string WriteXmlToString()
        {
            // The StringWriter uses the invariant culture, so the string used for equality and
            // hashing does not depend on the current culture.
            StringWriter sb = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            XmlWriter writer = XmlWriter.Create(sb);
            WriteXmlDoc(writer);
            return sb.ToString();
        }

        private void WriteXmlDoc(XmlWriter xmlWriter)
        {
            // Flushing at the end makes sure all output has reached the stream or StringWriter
            // before the caller reads it.
            xmlWriter.WriteStartDocument();
            Write(xmlWriter);
            xmlWriter.WriteEndDocument();
            xmlWriter.Flush();
        }

        #endregion

        #region IScriptTrustIdentity Members

        string IScriptTrustIdentity.Name
        {
            get { return name; }
        }

        ScriptTrustService.ScriptType IScriptTrustIdentity.ScriptType
        {
            // Reported to the trust service as the OldScripts type, with every language and
            // built-in flag below set to false.
            get { return ScriptTrustService.ScriptType.OldScripts; }
        }

        string IScriptTrustIdentity.Hash
        {
            get { return trustApproval.Hash; }
        }

        bool IScriptTrustIdentity.IsDaldatroScript
        {
            get { return false; }
        }

        bool IScriptTrustIdentity.IsPythonScript
        {
            get { return false; }
        }

        bool IScriptTrustIdentity.IsRScript
        {
            get { return false; }
        }

        /// <summary>
        /// A document script is written by a user, never generated as a built-in data function.
        /// </summary>
        bool IScriptTrustIdentity.IsBuiltInDataFunction
        {
            get { return false; }
        }

        #endregion

        #region IApprovedScriptTrustIdentity Members

        string IApprovedScriptTrustIdentity.ApprovalStamp
        {
            get { return trustApproval.ApprovalStamp; }
        }

        IEnumerable<string> IApprovedScriptTrustIdentity.AdditionalApprovalStamps
        {
            get { return trustApproval.AdditionalApprovalStamps; }
        }

        bool IApprovedScriptTrustIdentity.CreatedProgrammatically
        {
            // This member and IgnoreTrustCheck return false for every instance, so trust checks
            // always apply to these definitions.
            get { return false; }
        }

        bool IApprovedScriptTrustIdentity.IgnoreTrustCheck(Framework.Preferences.IImmutablePreferences preferences)
        {
            return false;
        }

        #endregion

        #region internal helpers

        /// <summary>
        /// If the code is unchanged, the hash and existing stamps are kept, and the current user's
        /// approval is added only if they have not already approved. If the code changed, Create
        /// builds a fresh stamp from the new hash and drops any additional stamps.
        /// </summary>
        internal ScriptDefinition CreateEditedScript(string newName, string newDescription, string newScriptCode, 
            ScriptLanguage newLanguage, 
            ScriptParameterCollection newParameters,
            bool newWrapInTransaction)
        {
            if (this.scriptCode.EqualsOrdinal(newScriptCode))
            {
                ScriptTrustApproval approval = this.trustApproval;
                if (!((IApprovedScriptTrustIdentity) this).IsApprovedByCurrentUser(ClientType.Client))
                {
                    approval = approval.WithAdditionalApproval();
                }
              
                // This path uses the private constructor, which checks only the name, not the
                // parameters against the language.
                return new ScriptDefinition(newName, newDescription, scriptCode, newLanguage, newParameters, newWrapInTransaction, approval);
            }

            return Create(newName, newDescription, newScriptCode, newLanguage, newParameters, true, newWrapInTransaction);
        }

        internal ScriptDefinition RemoveApprovalForCurrentUser()
        {
            // Same content with WithRevokedApproval applied to the approval; the hash is
            // unchanged.
            return new ScriptDefinition(name, this.Description, this.scriptCode, this.language, this.parameters, this.wrapInTransaction, trustApproval.WithRevokedApproval());
        }
        #endregion
    }
}
