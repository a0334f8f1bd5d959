/*
 * Represents an external action that calls an HTTP service described by a JSON bundle, and holds
 * everything needed to describe, persist, compare and invoke it. TryCreate parses a bundle into a
 * service description and converts each of its parameters through Parameter.Create. It then passes
 * them to Create, which checks the required strings and the parameter rules before calling the
 * constructor. At invocation time Invoke gets a bearer token for the issuer URL and resolves the
 * server URL, asks the validator to check the service and build the request, then sends it and
 * treats any 2xx status as success. Serialization is versioned: gsbc is only written and read at
 * persistence version 57 or later, and the nested Parameter type adds its range, enum and item
 * fields at versions 60 and 61.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
    // This is an internal class and will not be stable over time. Use with caution.
    [Serializable]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    [PersistenceCompatibilityFieldAdded(57, 0, "gsbc", typeof(string))]
    [PersistenceVersion(57, 0)]
    internal class MeshActionEndPoint : ExternalActionEndPoint
    {
        #region Fields

        /// <summary>
        /// One logger serves the class; the nested Parameter type also writes through it when it
        /// rejects duplicate enum values or negative limits.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(MeshActionEndPoint));

        /// <summary>
        /// All fields are readonly and set once, either through the protected constructor or the
        /// serialization constructor, so an instance never changes after it is built.
        /// </summary>
        private readonly string serviceId;
        /// <summary>
        /// Create rejects a null gsbc, but instances read from data persisted before version 57
        /// carry null here; Equals and EqualsWithGsbcAllowedToBeNull treat that null differently.
        /// </summary>
        private readonly string gsbc;
        private readonly string baseUrl;
        /// <summary>
        /// GetCardBundle builds the displayed URL as BaseUrl + BasePath + Path with no separator
        /// added, so any slashes must already be part of these values.
        /// </summary>
        private readonly string basePath;
        private readonly string path;
        /// <summary>
        /// Selects which current token TryGetToken asks for.
        /// </summary>
        private readonly string issuerUrl;
        private readonly string method;
        private readonly string title;
        private readonly string description;
        /// <summary>
        /// Checked by ValidateParameters only when built through Create; the serialization
        /// constructor takes the array as stored.
        /// </summary>
        private readonly Parameter[] parameters;
        #endregion

        #region ctor

        /// <summary>
        /// Called by Create for the VSP function to create a new Mesh End Point
        /// </summary>
        protected MeshActionEndPoint(string serviceId, string gsbc, string baseUrl, string basePath, string path, string issuerUrl, string method, string title, string description, Parameter[] parameters)
        {
            // Plain assignment with no checks; Create runs the argument and parameter validation
            // before it reaches this constructor.
            this.serviceId = serviceId;
            this.gsbc = gsbc;
            this.baseUrl = baseUrl;
            this.basePath = basePath;
            this.path = path;
            this.issuerUrl = issuerUrl;
            this.method = method;
            this.title = title;
            this.description = description;
            this.parameters = parameters;
        }

        /// <summary>
        /// The base constructor restores the base class state first; the keys read here are the
        /// ones GetObjectData writes.
        /// </summary>
        protected MeshActionEndPoint(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            serviceId = (string)info.GetValue("serviceId", typeof(string));
            baseUrl = (string)info.GetValue("baseUrl", typeof(string));
            basePath = (string)info.GetValue("basePath", typeof(string));
            path = (string)info.GetValue("path", typeof(string));
            issuerUrl = (string)info.GetValue("issuerUrl", typeof(string));
            method = (string)info.GetValue("method", typeof(string));
            title = (string)info.GetValue("title", typeof(string));
            description = (string)info.GetValue("description", typeof(string));
            parameters = (Parameter[])info.GetValue("parameters", typeof(Parameter[]));

            // The persisted version recorded for this type tells whether the stored data already
            // has the gsbc field.
            PersistenceVersionAttribute version = context.GetPersistedVersion(info, typeof(MeshActionEndPoint));

            // Data written before version 57 has no gsbc entry, so reading it would fail; for
            // example stored version 56.0 leaves gsbc null, while 57.0 reads the stored string.
            gsbc = version.GreaterThanOrEqual(57, 0) ? (string)info.GetValue("gsbc", typeof(string)) : null;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Tries to invoke the action represented in the HttpWebRequest. Returns true on success and false on failure.
        /// The out parameter statusDescription is populated with the status message.
        /// </summary>
        public bool TryInvoke(HttpWebRequest request, out string statusDescription)
        {
            // GetResponse sends the request, and the using block disposes the response once the
            // status has been read. Error statuses that HttpWebRequest reports as WebException
            // leave this method as exceptions instead of returning false.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                statusDescription = response.StatusDescription;
                int statusCode = (int)response.StatusCode;
                // Success is any status from 200 to 299 inclusive; for example 204 counts as
                // success, 302 does not.
                return statusCode >= 200 && statusCode <= 299;
            }
        }

        /// <summary>
        /// Add the post body to the request. Right now, we POST the original bundle.
        /// This can be modified at a later stage to post an abstraction of the body.
        /// </summary>
        public virtual void AddBodyToRequest(WebRequest request, string body, Encoding encoding)
        {
            // A null or empty body writes nothing and never opens the request stream.
            if (String.IsNullOrEmpty(body))
            {
                return;
            }

            // The caller supplies the encoding; the encoded byte count, not the character count,
            // is what gets written.
            var data = encoding.GetBytes(body);

            // Disposing the stream finishes the body write before the request is sent.
            using (var dataStream = request.GetRequestStream())
            {
                dataStream.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Virtual so a subclass can supply the token another way; this version asks the token
        /// controller for the current token of this endpoint's issuer URL, using the given service
        /// provider.
        /// </summary>
        public virtual bool TryGetToken(IServiceProvider serviceProvider, out AdapterToken token)
        {
            return TibcoMeshAuthTokenController.TryGetCurrentToken(serviceProvider, issuerUrl, out token);
        }

        /// <summary>
        /// Invokes the action represented by the ExternalActionEndpoint.
        /// </summary>
        /// <param name="arguments">The action arguments.</param>
        /// <param name="serviceProvider">IServiceProvider for the visual with the selected markings, filterings etc.</param>
        public override void Invoke(ActionArguments arguments, IServiceProvider serviceProvider)
        {
            // A true result with a null token also counts as failure, so the later reads of
            // token.Issuer and token.AccessToken never see null.
            if (!TryGetToken(serviceProvider, out AdapterToken token) || token == null)
            {
                log.Error($"Failed to acquire the authentication token for issuer '{issuerUrl}'.");
                throw new AuthenticationException(Resources.MeshActionEndPoint_Invoke___Could_not_acquire_the_authentication_token_);
            }

            // The server URL is looked up by the token's own issuer, not by this endpoint's
            // issuerUrl field.
            var serverUrl = TibcoMeshAuthTokenController.GetMeshServerUrl(token.Issuer, serviceProvider);
            if (serverUrl == null)
            {
                log.ErrorFormat("Internal error fetching the mesh server url for issuer '{0}'.", token.Issuer);
                throw ExceptionHelper.InvalidOperation(Resources.MeshActionEndPoint_Invoke___Internal_error_);
            }

            // The validator checks the service against the server with the access token before any
            // request is built; a false result becomes a generic internal error.
            if (!MeshActionEndPointValidator.ValidateService(this, serverUrl, token.AccessToken))
            {
                throw ExceptionHelper.InvalidOperation(Resources.MeshActionEndPoint_Invoke___Internal_error_);
            }

            // Request construction from the action arguments is handed to the validator, which
            // returns the HttpWebRequest that TryInvoke sends.
            if (!MeshActionEndPointValidator.TryBuildRequest(this, arguments, out var request))
            {
                throw ExceptionHelper.InvalidOperation(Resources.MeshActionEndPoint_Invoke___Internal_error_);
            }

            // The bearer header must be in place before TryInvoke, because TryInvoke sends the
            // request at once.
            request.Headers.Add("Authorization", "Bearer " + token.AccessToken);
            // A status outside 2xx becomes an exception carrying the response's status
            // description.
            if (!TryInvoke(request, out string statusDescription))
            {
                throw ExceptionHelper.InvalidOperation(Resources.MeshActionEndPoint_Invoke___The_External_Action_returned_an_error_message___0__, statusDescription);
            }
        }

        public override JsonBundle ToBundle(IServiceProvider serviceProvider)
        {
            // requiresAuthentication is true when no service provider is given or no current token
            // exists for the issuer. The token itself is discarded and never placed in the bundle.
            var requiresAuthentication = serviceProvider == null || !TryGetToken(serviceProvider, out AdapterToken _);
            // Each parameter contributes its own ToBundle output, which includes nested items but
            // leaves out ranges, enums and item limits.
            return new JsonBundle()
                .Add("title", Title)
                .Add("gsbc", Gsbc)
                .Add("serviceId", this.serviceId)
                .Add("path", Path)
                .Add("method", this.method)
                .Add("description", this.description)
                .Add("baseUrl", this.baseUrl)
                .Add("basePath", this.basePath)
                .Add("parameters", this.parameters.Select(p => p.ToBundle()).ToArray())
                .Add("issuerUrl", this.issuerUrl)
                .Add("requiresAuthentication", requiresAuthentication);
        }

        /// <summary>
        /// Converts a JSON bundle into an endpoint, turning argument errors into a null result plus
        /// a message instead of an exception.
        /// </summary>
        public static MeshActionEndPoint TryCreate(JsonBundle bundle, out string errorMessage)
        {
            try
            {
                // The bundle is round-tripped through its JSON text into a service description.
                // Each parameter then goes through Parameter.Create, which throws
                // ArgumentException for duplicate enum values or negative limits.
                var service = MeshService.FromJson(bundle.ToJson());
                errorMessage = null;
                // Create checks the required strings and the parameter rules; a null required
                // value raises ArgumentNullException, caught below.
                return Create(service.ServiceId, service.Gsbc, service.BaseUrl, service.BasePath, service.Path,
                    service.IssuerUrl, service.Method, service.Title, service.Description,
                    service.Parameters.Select(Parameter.Create).ToArray());
            }
            catch (ArgumentNullException anex)
            {
                // Both catches return the same shape of result; exceptions of any other type are
                // not caught here and reach the caller.
                errorMessage = anex.Message;
                return null;
            }
            catch (ArgumentException aex)
            {
                errorMessage = aex.Message;
                return null;
            }
        }

        /// <summary>
        /// Throws exception for incorrect states.
        ///    serviceId      :   Cannot be null
        ///    baseUrl        :   Cannot be null
        ///    basePath       :   Cannot be null
        ///    path           :   Cannot be null
        ///    method         :   Cannot be null
        ///    parameters     :   If there are multiple parameters with the same name the method will also check for
        ///                       varying casing.Also checks if the parameters are valid, such as the min cannot be larger than the max value etc.
        /// </summary>
        public static MeshActionEndPoint Create(string serviceId, string gsbc, string baseUrl, string basePath, string path,
            string issuerUrl, string method, string title, string description, params Parameter[] parameters)
        {
            // Title and description are not checked and may be null; every other string argument
            // must be non-null.
            Robustness.ValidateArgumentNotNull(nameof(serviceId), serviceId);
            Robustness.ValidateArgumentNotNull(nameof(gsbc), gsbc);
            Robustness.ValidateArgumentNotNull(nameof(baseUrl), baseUrl);
            Robustness.ValidateArgumentNotNull(nameof(basePath), basePath);
            Robustness.ValidateArgumentNotNull(nameof(path), path);
            Robustness.ValidateArgumentNotNull(nameof(issuerUrl), issuerUrl);
            Robustness.ValidateArgumentNotNull(nameof(method), method);

            // Parameter rules are checked before the instance exists, so an invalid parameter set
            // never produces an endpoint.
            ValidateParameters(parameters);

            return new MeshActionEndPoint(serviceId, gsbc, baseUrl, basePath, path, issuerUrl, method, title,
                 description, parameters);
        }

        /// <summary>
        /// Maps a type name to a primitive type by exact, case-sensitive match, so 'array',
        /// 'object' or 'String' all give Invalid and false.
        /// </summary>
        private static bool TryMapType(Parameter parameter, out PrimitiveParameterType type)
        {
            switch (parameter.Type)
            {
                case "string":
                    type = PrimitiveParameterType.String;
                    return true;
                case "number":
                    type = PrimitiveParameterType.Number;
                    return true;
                case "integer":
                    type = PrimitiveParameterType.Integer;
                    return true;
                case "boolean":
                    type = PrimitiveParameterType.Boolean;
                    return true;
            }

            // The out parameter must be assigned on the failure path too.
            type = PrimitiveParameterType.Invalid;
            return false;
        }

        /// <summary>
        /// Builds a value parameter from a primitive-typed Parameter, passing its enum sets, bounds
        /// and length limits through unchanged.
        /// </summary>
        private static ValueParameter CreateValueParameter(Parameter parameter)
        {
            if (TryMapType(parameter, out PrimitiveParameterType type))
            {
                return ValueParameter.FromPrimitiveType(parameter.Name, type, parameter.Required, parameter.Description, parameter.StringEnumEntries, parameter.IntegerEnumEntries, parameter.NumberEnumEntries, parameter.BoolEnumEntries, parameter.Maximum, parameter.ExclusiveMaximum, parameter.Minimum, parameter.ExclusiveMinimum, parameter.MaxLength, parameter.MinLength);
            }

            // A non-primitive type such as 'object' throws ArgumentException here, which
            // TryCreateActionInputs turns into an error message.
            throw ExceptionHelper.Argument("Invalid parameter type {0}.", parameter.Type);
        }

        private static void ValidateParameters(params Parameter[] parameters)
        {
            // Body and formData parameters are mutually exclusive; locations match ordinally, so
            // 'Body' counts as neither.
            Parameter[] bodies = parameters.Where(p => p.In.EqualsOrdinal("body")).ToArray();
            Parameter[] formDatas = parameters.Where(p => p.In.EqualsOrdinal("formData")).ToArray();

            if (bodies.Any() && formDatas.Any())
            {
                throw ExceptionHelper.Argument("External action contains both body and formData parameters.");
            }

            // Names are grouped with the default string comparer, which is case-sensitive, so 'id'
            // and 'Id' are not reported. For example names a, b, a give the list 'a'. Only
            // top-level names are grouped; item names are not.
            string[] duplicatedNames = parameters
                .GroupBy(p => p.Name, p => p.Name,
                    (name, arr) => new
                    {
                        name,
                        count = arr.Count()
                    })
                .Where(g => g.count > 1)
                .Select(g => g.name)
                .ToArray();

            if (duplicatedNames.Length > 0)
            {
                throw ExceptionHelper.Argument("External action contains multiple parameters with the same name: " + string.Join(", ", duplicatedNames) + ".");
            }

            // Only top-level parameters are inspected; array items are checked for their type but
            // not walked recursively.
            foreach (Parameter parameter in parameters)
            {
                if (parameter.Type == "array")
                {
                    // An array must declare at least one item; null and empty item lists are
                    // rejected alike.
                    if (parameter.Items == null || !parameter.Items.Any())
                    {
                        throw ExceptionHelper.Argument("External action contains empty array parameter.");
                    }
                }

                if (parameter.Type == "array" && parameter.Items != null)
                {
                    // One level of nesting is allowed, so an array whose items are themselves
                    // arrays is rejected before it can reach DataViewInput.
                    if (parameter.Items.Any(p2 => p2.Type == "array"))
                    {
                        throw ExceptionHelper.Argument("External action contains multi dimensional array parameter.");
                    }
                }
            }
        }

        /// <summary>
        /// Builds one input per visible parameter and returns null with the message of the first
        /// ArgumentException raised while building them.
        /// </summary>
        public override ExternalActionInput[] TryCreateActionInputs(out string errorMessage)
        {
            var actionInputs = new List<ExternalActionInput>();

            foreach (var parameter in Parameters)
            {
                // Hidden parameters (headers whose name starts with 'X-') get no input.
                if (parameter.Hidden)
                {
                    continue;
                }

                try
                {
                    ExternalActionInput input;
                    // Arrays become data-view inputs with one value parameter per item; every
                    // other type becomes a single value input.
                    if (parameter.Type == "array")
                    {
                        // Null items pass through as null; for endpoints built through Create,
                        // ValidateParameters has already rejected that case.
                        input = new DataViewInput(
                            parameter.Name,
                            parameter.Required,
                            parameter.Description,
                            parameter.Items?.Select(CreateValueParameter).ToArray(),
                            parameter.MinItems,
                            parameter.MaxItems,
                            parameter.UniqueItems);
                    }
                    else
                    {
                        input = ValueInput.Create(CreateValueParameter(parameter));
                    }

                    actionInputs.Add(input);
                }
                catch (ArgumentException aex)
                {
                    // Inputs already built are dropped, so the caller gets null rather than a
                    // partial array.
                    errorMessage = aex.Message;
                    return null;
                }
            }

            errorMessage = null;

            return actionInputs.ToArray();
        }

        #endregion Public methods

        #region Properties

        /// <summary>
        /// Read-only views of the fields; Parameters returns the stored array itself, not a copy.
        /// </summary>
        public string Path => this.path;
        public string Method => this.method;
        public string Title => this.title;
        public string Description => this.description;
        public string ServiceId => this.serviceId;
        public string Gsbc => this.gsbc;
        public string BasePath => this.basePath;
        public string BaseUrl => this.baseUrl;
        public string IssuerUrl => this.issuerUrl;
        public Parameter[] Parameters => this.parameters;
        #endregion

        #region ISerializable methods

        /// <summary>
        /// Writes the same keys the serialization constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("serviceId", this.serviceId);
            info.AddValue("baseUrl", this.baseUrl);
            info.AddValue("basePath", this.basePath);
            info.AddValue("path", this.path);
            info.AddValue("issuerUrl", this.issuerUrl);
            info.AddValue("method", this.method);
            info.AddValue("title", this.title);
            info.AddValue("description",this.description);
            info.AddValue("parameters", this.parameters);

            // The target version decides whether gsbc is written, so data saved for a pre-57
            // reader has no key that reader does not expect.
            PersistenceVersionAttribute version = context.GetPersistingVersion();

            if (version.GreaterThanOrEqual(57, 0))
            {
                info.AddValue("gsbc", this.gsbc);
            }
        }

        /// <summary>
        /// Equal only when the base comparison holds, the other object is also this type, every
        /// non-gsbc field matches, and gsbc matches by string equality, where null equals only
        /// null.
        /// </summary>
        public override bool Equals(object other)
        {
            if (base.Equals(other))
            {
                if (other is MeshActionEndPoint otherMeshActionEP)
                {
                    if (EqualsWithoutGsbc(otherMeshActionEP))
                    {
                        return this.gsbc == otherMeshActionEP.gsbc;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Parameter lists compare by length plus containment, so order does not matter; for
        /// example [a, b] equals [b, a], while [a, b] and [a, c] differ.
        /// </summary>
        private bool EqualsWithoutGsbc(MeshActionEndPoint otherMeshActionEndPoint)
        {
            return this.ServiceId == otherMeshActionEndPoint.ServiceId
                && this.BasePath == otherMeshActionEndPoint.BasePath
                && this.Path == otherMeshActionEndPoint.Path
                && this.BaseUrl == otherMeshActionEndPoint.BaseUrl
                && this.issuerUrl == otherMeshActionEndPoint.issuerUrl
                && this.Method == otherMeshActionEndPoint.Method
                && this.Description == otherMeshActionEndPoint.Description
                && this.Title == otherMeshActionEndPoint.Title
                && this.Parameters.Length == otherMeshActionEndPoint.Parameters.Length
                && this.Parameters.All(p => otherMeshActionEndPoint.Parameters.Contains(p));
        }

        /// <summary>
        /// Looser equality in which a null gsbc on either side acts as a wildcard, so an endpoint
        /// read from pre-57 data can match one created later. For example null against 'x' passes
        /// the gsbc check, while 'x' against 'y' fails it.
        /// </summary>
        public bool EqualsWithGsbcAllowedToBeNull(object other)
        {
            if (other is MeshActionEndPoint otherMeshActionEndPoint)
            {
                if (otherMeshActionEndPoint.gsbc == this.gsbc || this.gsbc == null || otherMeshActionEndPoint.gsbc == null)
                {
                    return base.Equals(other) && EqualsWithoutGsbc(otherMeshActionEndPoint);
                }
            }

            return false;
        }

        /// <summary>
        /// Multi-line text with one block per parameter between braces; BaseUrl is not included.
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            result.AppendLine("ServiceId: " + this.serviceId);
            result.AppendLine("gsbc: " + this.gsbc);
            result.AppendLine("BasePath: " + this.basePath);
            result.AppendLine("Path: " + this.path);
            result.AppendLine("IssuerUrl: " + this.issuerUrl);
            result.AppendLine("Method: " + this.method);
            result.AppendLine("Description: " + this.description);
            result.AppendLine("Title: " + this.title);

            if (this.parameters != null)
            {
                result.AppendLine("Parameters: {");
                foreach (Parameter parameter in this.parameters)
                {
                    result.AppendLine(parameter.ToString());
                }

                result.AppendLine("}");
            }
            return result.ToString();
        }

        /// <summary>
        /// Decides whether this endpoint can be persisted at the given version. The type does not
        /// exist below 56, and versions from 56 up to 57 reject endpoints that carry an integer
        /// parameter.
        /// </summary>
        public override bool IsSupported(PersistenceVersionAttribute version)
        {
            if (version.IsLessThan(56, 0))
            {
                return false;
            }

            if (version.IsLessThan(57, 0))
            {
                // Checks top-level parameters and their direct items, matching the single nesting
                // level ValidateParameters allows; for example an array of 'integer' items
                // persisted at 56.5 returns false.
                if (this.parameters.Any(p =>
                    IsBaseTypeInteger(p)
                    ||
                    p.Items != null && p.Items.Any(IsBaseTypeInteger)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Folds item hashes as hash = 23*hash + 137*h; items hashing to 1 and then 2 give 137,
        /// then 23*137 + 274 = 3425. Overflow wraps under default unchecked arithmetic.
        /// </summary>
        private static int ComputeHashCode(IEnumerable<object> objects)
        {
            int hash = 0;
            foreach (var obj in objects)
            {
                hash = 23 * hash + 137 * obj.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Hashes the string fields through a value tuple, then folds in each parameter and,
        /// recursively, its items.
        /// </summary>
        public override int GetHashCode()
        {
            // BaseUrl is not part of the tuple.
            int hashCode = (Description, Method, BasePath, Path, IssuerUrl, ServiceId, Gsbc, Title).GetHashCode();

            if (this.parameters != null)
            {
                // The local function captures hashCode and updates it in place, visiting each
                // parameter before its items, depth first.
                void ComputeParameterHashCode(Parameter p)
                {
                    // Only location, name, type, hidden flag and required flag of each parameter
                    // contribute; limits, enums and description do not.
                    hashCode = 23 * hashCode + 137 * (p.In, p.Name, p.Type, p.Hidden, p.Required).GetHashCode();
                    if(p.Items != null)
                        p.Items.ForEach(ComputeParameterHashCode);
                }

                this.parameters.ForEach(ComputeParameterHashCode);
            }

            return hashCode;
        }

        /// <summary>
        /// Describes one service parameter: its location (In), its type name, and optional enum
        /// sets, numeric bounds, length limits and array item rules. The attributes record which
        /// serialized fields appeared at versions 60 and 61, and the serialization constructor and
        /// GetObjectData check those versions before reading or writing them.
        /// </summary>
        [PersistenceCompatibilityFieldAdded(60, 0, "StringEnumEntries", typeof(List<string>))]
        [PersistenceCompatibilityFieldAdded(60, 0, "IntegerEnumEntries", typeof(List<int>))]
        [PersistenceCompatibilityFieldAdded(60, 0, "NumberEnumEntries", typeof(List<double>))]
        [PersistenceCompatibilityFieldAdded(60, 0, "BooleanEnumEntries", typeof(List<bool>))]
        [PersistenceCompatibilityFieldAdded(60, 0, "Maximum", typeof(double))]
        [PersistenceCompatibilityFieldAdded(60, 0, "ExclusiveMaximum", typeof(bool))]
        [PersistenceCompatibilityFieldAdded(60, 0, "Minimum", typeof(double))]
        [PersistenceCompatibilityFieldAdded(60, 0, "ExclusiveMinimum", typeof(bool))]
        [PersistenceCompatibilityFieldAdded(60, 0, "MaxLength", typeof(uint))]
        [PersistenceCompatibilityFieldAdded(60, 0, "MinLength", typeof(uint))]
        [PersistenceCompatibilityFieldAdded(60, 0, "Description", typeof(string))]
        [PersistenceCompatibilityFieldAdded(61, 0, "MinItems", typeof(uint))]
        [PersistenceCompatibilityFieldAdded(61, 0, "MaxItems", typeof(uint))]
        [PersistenceCompatibilityFieldAdded(61, 0, "UniqueItems", typeof(bool))]
        [PersistenceCompatibilityTypeAdded(56, 0)]
        [PersistenceVersion(61, 0)]
        [Serializable]
        [Immutable]
        public sealed class Parameter : ISerializable
        {
            #region Properties

            public string Name { get; }
            /// <summary>
            /// Lowercase type name such as 'string', 'integer' or 'array', as produced by Create.
            /// </summary>
            public string Type { get; }
            /// <summary>
            /// Lowercase location name, or empty when the source parameter carries no location.
            /// </summary>
            public string In { get; }
            public bool Required { get; }
            /// <summary>
            /// Derived, not stored: a header whose name starts with 'X-' (case-sensitive) is
            /// hidden. 'X-Trace' in header is hidden; 'x-trace' in header or 'X-Trace' in query is
            /// not.
            /// </summary>
            public bool Hidden => Name.StartsWith("X-") && In == "header";

            /// <summary>
            /// Item schemas of an array parameter; null when the source gave none.
            /// </summary>
            public Parameter[] Items { get; }
            /// <summary>
            /// Enum sets are null when no allowed values were given; Create never stores an empty
            /// set.
            /// </summary>
            public HashSet<string> StringEnumEntries { get; }
            public HashSet<int> IntegerEnumEntries { get; }
            public HashSet<double> NumberEnumEntries { get; }
            public HashSet<bool> BoolEnumEntries { get; }
            public string Description { get; }
            /// <summary>
            /// An unset bound defaults to double.MaxValue, or double.MinValue for Minimum, so the
            /// range is effectively open.
            /// </summary>
            public double Maximum { get; }

            public bool ExclusiveMaximum { get; }

            public double Minimum { get; }
            public bool ExclusiveMinimum { get; }

            /// <summary>
            /// Unset MaxLength and MaxItems default to uint.MaxValue, while MinLength and MinItems
            /// default to 0.
            /// </summary>
            public uint MaxLength { get; }

            public uint MinLength { get; }
            public uint MinItems { get; }
            public uint MaxItems { get; }
            public bool UniqueItems { get; }

            #endregion Properties

            #region ctor

            /// <summary>
            /// ctor for the unit tests
            /// </summary>
            public Parameter(string name, string type, string @in, bool required, string description,
                IEnumerable<Parameter> items, HashSet<string> stringEnumEntries, HashSet<bool> boolEnumEntries,
                HashSet<int> integerEnumEntries, HashSet<double> numberEnumEntries, double? maximum,
                bool? exclusiveMaximum, double? minimum, bool? exclusiveMinimum, uint? maxLength, uint? minLength, uint? minItems, uint? maxItems, bool? uniqueItems)
            {
                // Nullable limits fall back to open defaults here; for example a null maximum
                // gives double.MaxValue and a null exclusiveMaximum gives false.
                Name = name;
                Type = type;
                In = @in;
                Required = required;
                StringEnumEntries = stringEnumEntries;
                BoolEnumEntries = boolEnumEntries;
                IntegerEnumEntries = integerEnumEntries;
                NumberEnumEntries = numberEnumEntries;
                // ToArray copies the items, so later changes to the source sequence do not reach
                // this parameter; a null sequence stays null.
                Items = items?.ToArray();
                Description = description;
                Maximum = maximum ?? double.MaxValue;
                ExclusiveMaximum = exclusiveMaximum ?? false;
                Minimum = minimum ?? double.MinValue;
                ExclusiveMinimum = exclusiveMinimum ?? false;
                MaxLength = maxLength ?? uint.MaxValue;
                MinLength = minLength ?? 0;
                MinItems = minItems ?? 0;
                MaxItems = maxItems ?? uint.MaxValue;
                UniqueItems = uniqueItems ?? false;
            }

            private Parameter(SerializationInfo info, StreamingContext context)
            {
                Name = info.GetString("Name");
                Type = info.GetString("Type");
                In = info.GetString("In");
                Required = info.GetBoolean("Required");
                Items = info.GetValue<Parameter[]>("Items");

                // Fields added at version 60 (enums, bounds, lengths, description) and at 61 (item
                // counts and uniqueness) are read only when the stored data is at least that new;
                // older data gets fixed defaults instead.
                PersistenceVersionAttribute version = context.GetPersistedVersion(info, typeof(Parameter));
                StringEnumEntries = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<HashSet<string>>("StringEnumEntries") : null;
                NumberEnumEntries = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<HashSet<double>>("NumberEnumEntries") : null;
                IntegerEnumEntries = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<HashSet<int>>("IntegerEnumEntries") : null;
                BoolEnumEntries = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<HashSet<bool>>("BooleanEnumEntries") : null;
                Maximum = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<double>("Maximum") : double.MaxValue;
                // The && short-circuits, so older data skips the read entirely and gets false.
                ExclusiveMaximum = version.IsGreaterThanOrEqual(60, 0) && info.GetValue<bool>("ExclusiveMaximum");
                Minimum = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<double>("Minimum") : double.MinValue;
                ExclusiveMinimum = version.IsGreaterThanOrEqual(60, 0) && info.GetValue<bool>("ExclusiveMinimum");
                // For data older than 60 the fallback is int.MaxValue cast to uint, i.e.
                // 2147483647.
                MaxLength = (uint)(version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<uint>("MaxLength") : int.MaxValue);
                MinLength = (uint)(version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<uint>("MinLength") : 0);
                // Data older than 60 has no description, so it becomes an empty string rather than
                // null.
                Description = version.IsGreaterThanOrEqual(60, 0) ? info.GetValue<string>("Description") : string.Empty;
                MinItems = (uint)(version.IsGreaterThanOrEqual(61, 0) ? info.GetValue<uint>("MinItems") : 0);
                MaxItems = version.IsGreaterThanOrEqual(61, 0) ? info.GetValue<uint>("MaxItems") : uint.MaxValue;
                UniqueItems = version.IsGreaterThanOrEqual(61, 0) && info.GetValue<bool>("UniqueItems");
            }

            /// <summary>
            /// Rejects arrays with repeated values, while null and all-distinct arrays pass. For
            /// example [1, 2, 2, 3, 3] is reported as '2,3' in both the log and the
            /// ArgumentException.
            /// </summary>
            internal static void Verify<T>(T[] enums)
            {
                if (enums == null || (enums.Length == enums.Distinct().Count())) return;
                var badInput = enums.GroupBy(item => item).Where(group => group.Count() > 1).Select(group => group.Key).ToList();
                log.ErrorFormat("There are duplicates in the Enum collection '{0}'.", string.Join(",", badInput));
                throw ExceptionHelper.Argument("There are duplicates in the Enum collection: {0}", string.Join(",", badInput));
            }

            #endregion ctor

            #region Methods

            /// <summary>
            /// Writes the keys in the same version groups the serialization constructor reads,
            /// leaving out any group newer than the target version so an older reader never meets
            /// unknown keys.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Name", Name);
                info.AddValue("Type", Type);
                info.AddValue("In", In);
                info.AddValue("Required", Required);
                // Items are written as a nested Parameter array, each serialized through this same
                // method.
                info.AddValue("Items", Items);

                PersistenceVersionAttribute version = context.GetPersistingVersion();
                if (version.IsGreaterThanOrEqual(60, 0))
                {
                    info.AddValue("StringEnumEntries", StringEnumEntries);
                    info.AddValue("NumberEnumEntries", NumberEnumEntries);
                    info.AddValue("IntegerEnumEntries", IntegerEnumEntries);
                    info.AddValue("BooleanEnumEntries", BoolEnumEntries);
                    info.AddValue("Maximum", Maximum);
                    info.AddValue("ExclusiveMaximum", ExclusiveMaximum);
                    info.AddValue("Minimum", Minimum);
                    info.AddValue("ExclusiveMinimum", ExclusiveMinimum);
                    info.AddValue("MaxLength", MaxLength);
                    info.AddValue("MinLength", MinLength);
                    info.AddValue("Description", Description);
                }
                if (version.IsGreaterThanOrEqual(61, 0))
                {
                    info.AddValue("MinItems", MinItems);
                    info.AddValue("MaxItems", MaxItems);
                    info.AddValue("UniqueItems", UniqueItems);
                }
            }

            /// <summary>
            /// Lists only name, type, location, required flag and nested items; ranges and enums
            /// are left out.
            /// </summary>
            public override string ToString()
            {
                var result = new StringBuilder();
                result.AppendLine("Name: " + Name);
                result.AppendLine("Type: " + Type);
                result.AppendLine("In: " + In);
                result.AppendLine("Required: " + Required);
                if (Items != null)
                {
                    result.AppendLine("Items: {");
                    foreach (var item in Items)
                    {
                        result.AppendLine(item.ToString());
                    }

                    result.AppendLine("}");
                }
                return result.ToString();
            }

            /// <summary>
            /// The location goes under the key 'parameterIn'; ranges, enums and item limits are not
            /// included.
            /// </summary>
            public JsonBundle ToBundle()
            {
                var bundle = new JsonBundle()
                    .Add("name", Name)
                    .Add("type", Type)
                    .Add("parameterIn", In)
                    .Add("required", Required)
                    .Add("description", Description);
                // Only parameters with items get an 'items' key, each item rendered recursively.
                if (Items != null)
                {
                    bundle.Add("items", Items.Select(i => i.ToBundle()).ToArray());
                }
                return bundle;
            }

            /// <summary>
            /// Converts a parsed service parameter, recursively for its items, rejecting duplicate
            /// enum values and negative length or count limits with ArgumentException.
            /// </summary>
            public static Parameter Create(MeshServiceBaseParameter meshServiceParameter)
            {
                // Only a MeshServiceParameter has a location; any other parameter type gets an
                // empty In, so it can never be Hidden or counted as body or formData.
                var location = (meshServiceParameter as MeshServiceParameter)?.ParameterIn.ToString().ToLower() ?? string.Empty;

                // Null stays null so the constructor can apply its default, while a negative value
                // overflows the unsigned conversion. For example a minLength of -1 throws with a
                // message naming the parameter and the field.
                uint? ConvertToUint(int? value, string name)
                {
                    // The default of uint? is null, not 0.
                    if (!value.HasValue) return default;

                    try
                    {
                        return Convert.ToUInt32(value);
                    }
                    catch (OverflowException)
                    {
                        var errorString =
                            $"'{name}' in parameter '{meshServiceParameter.Name}' is set to '{value}', but it must be an integer equal to or greater than zero";
                        log.ErrorFormat(errorString);

                        throw ExceptionHelper.Argument(errorString);
                    }
                }

                // Duplicates are checked on the raw arrays because the hash sets built below would
                // drop them silently.
                Verify(meshServiceParameter.StringEnum);
                Verify(meshServiceParameter.BooleanEnum);
                Verify(meshServiceParameter.IntegerEnum);
                Verify(meshServiceParameter.NumberEnum);

                // The type enum's name is lowercased to match the string names that TryMapType and
                // ValidateParameters compare against, so a value named Integer would become
                // 'integer'. Empty enum arrays become null sets.
                return new Parameter(meshServiceParameter.Name, meshServiceParameter.Type.ToString().ToLower(),
                    location, meshServiceParameter.Required, meshServiceParameter.Description,
                    (meshServiceParameter as MeshServiceParameter)?.Items?.Select(Create),
                    meshServiceParameter.StringEnum != null && meshServiceParameter.StringEnum.Length > 0
                        ? meshServiceParameter.StringEnum.ToHashSet()
                        : null,
                    meshServiceParameter.BooleanEnum != null && meshServiceParameter.BooleanEnum.Length > 0
                        ? meshServiceParameter.BooleanEnum.ToHashSet()
                        : null,
                    meshServiceParameter.IntegerEnum != null && meshServiceParameter.IntegerEnum.Length > 0
                        ? meshServiceParameter.IntegerEnum.ToHashSet()
                        : null,
                    meshServiceParameter.NumberEnum != null && meshServiceParameter.NumberEnum.Length > 0
                        ? meshServiceParameter.NumberEnum.ToHashSet()
                        : null,
                    meshServiceParameter.Maximum, meshServiceParameter.ExclusiveMaximum,
                    meshServiceParameter.Minimum, meshServiceParameter.ExclusiveMinimum,
                    ConvertToUint(meshServiceParameter.MaxLength, "maxLength"),
                    ConvertToUint(meshServiceParameter.MinLength, "minLength"),
                    ConvertToUint(meshServiceParameter.MinItems, "minItems"),
                    ConvertToUint(meshServiceParameter.MaxItems, "maxItems"),
                    meshServiceParameter.UniqueItems
                );
            }

            /// <summary>
            /// Two nulls are equal and one null is not; otherwise elements are compared pairwise in
            /// enumeration order.
            /// </summary>
            internal static bool SequenceEqualOrBothNull<T>(IEnumerable<T> listA, IEnumerable<T> listB)
            {
                if (listA is null && listB is null)
                {
                    return true;
                }
                if (listA is null || listB is null)
                {
                    return false;
                }
                return listA.SequenceEqual(listB);
            }

            /// <summary>
            /// Compares every stored field, including description and all limits, with items and
            /// enum sets compared in sequence order.
            /// </summary>
            public override bool Equals(object obj)
            {
                var param2 = obj as Parameter;
                if (param2 is null)
                {
                    return false;
                }
                if (Name != param2.Name)
                {
                    return false;
                }
                if (Description != param2.Description)
                {
                    return false;
                }
                if (Type != param2.Type)
                {
                    return false;
                }
                if (In != param2.In)
                {
                    return false;
                }
                if (Required != param2.Required)
                {
                    return false;
                }
                if (ExclusiveMaximum != param2.ExclusiveMaximum)
                {
                    return false;
                }
                if (ExclusiveMinimum != param2.ExclusiveMinimum)
                {
                    return false;
                }
                if (Maximum != param2.Maximum)
                {
                    return false;
                }
                if (Minimum != param2.Minimum)
                {
                    return false;
                }
                if (MaxLength != param2.MaxLength)
                {
                    return false;
                }
                if (MinLength != param2.MinLength)
                {
                    return false;
                }
                // Items compare recursively through this same Equals, called by SequenceEqual.
                if (!SequenceEqualOrBothNull<Parameter>(Items, param2.Items))
                {
                    return false;
                }
                if (!SequenceEqualOrBothNull<string>(StringEnumEntries, param2.StringEnumEntries))
                {
                    return false;
                }
                if (!SequenceEqualOrBothNull<int>(IntegerEnumEntries, param2.IntegerEnumEntries))
                {
                    return false;
                }
                if (!SequenceEqualOrBothNull<double>(NumberEnumEntries, param2.NumberEnumEntries))
                {
                    return false;
                }
                if (!SequenceEqualOrBothNull<bool>(BoolEnumEntries, param2.BoolEnumEntries))
                {
                    return false;
                }
                if (MinItems != param2.MinItems)
                {
                    return false;
                }
                if (MaxItems != param2.MaxItems)
                {
                    return false;
                }
                if (UniqueItems != param2.UniqueItems)
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Each step computes hash = hash + 137*hash + h, which is 138*hash + h. For example
            /// hash 5 followed by h = 2 gives 5 + 685 + 2 = 692. Description does not contribute.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = Name.GetHashCode();
                hash += 137 * hash + Type.GetHashCode();
                hash += 137 * hash + In.GetHashCode();
                hash += 137 * hash + Required.GetHashCode();
                if (Items != null)
                {
                    // Items are folded in order, each through its own recursive GetHashCode.
                    foreach (Parameter parameter in Items)
                    {
                        hash += 137 * hash + parameter.GetHashCode();
                    }
                }
                if (StringEnumEntries != null)
                {
                    hash += 137 * hash + StringEnumEntries.GetHashCode();
                }
                if (IntegerEnumEntries != null)
                {
                    hash += 137 * hash + IntegerEnumEntries.GetHashCode();
                }
                if (NumberEnumEntries != null)
                {
                    hash += 137 * hash + NumberEnumEntries.GetHashCode();
                }
                if (BoolEnumEntries != null)
                {
                    hash += 137 * hash + BoolEnumEntries.GetHashCode();
                }
                hash += 137 * hash + Maximum.GetHashCode();
                hash += 137 * hash + ExclusiveMaximum.GetHashCode();
                hash += 137 * hash + Minimum.GetHashCode();
                hash += 137 * hash + ExclusiveMinimum.GetHashCode();
                hash += 137 * hash + MaxLength.GetHashCode();
                hash += 137 * hash + MinLength.GetHashCode();
                hash += 137 * hash + MinItems.GetHashCode();
                hash += 137 * hash + MaxItems.GetHashCode();
                hash += 137 * hash + UniqueItems.GetHashCode();

                return hash;
            }
            #endregion Methods
        }

        #endregion ISerializable methods

        /// <summary>
        /// Builds the short summary of the action, with a URL made by plain concatenation; for
        /// example BaseUrl 'host', BasePath '/api' and Path '/run' give 'host/api/run'.
        /// </summary>
        public override JsonBundle GetCardBundle()
        {
            return new JsonBundle()
                 .Add("title", Title)
                 .Add("url", (BaseUrl + BasePath + Path))
                 .Add("method", Method)
                 .Add("description", Description);
        }

        /// <summary>
        /// True only when the type name is exactly 'integer'; IsSupported uses it to keep integer
        /// parameters out of data persisted below version 57.
        /// </summary>
        internal static bool IsBaseTypeInteger(Parameter parameter) => TryMapType(parameter, out var parameterType) && parameterType == PrimitiveParameterType.Integer;
    }
}
