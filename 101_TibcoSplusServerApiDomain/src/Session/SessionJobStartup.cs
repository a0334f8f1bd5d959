/*
 * Describes how to start a job inside an existing session. It requires a session token, always
 * runs asynchronously, and sends the token as the only request parameter.
 */
using System;
using System.Collections.Generic;
using Tibco.SplusServer.Api.Domain.Job;

namespace Tibco.SplusServer.Api.Domain.Session
{
    public class SessionJobStartup : JobStartup
    {
        private string _sessionToken;

        public SessionJobStartup(string sessionToken)
        {
            // Only null is rejected; an empty string is accepted as a token.
            if (sessionToken == null)
            {
                throw new ArgumentException("Session Token not specified");
            }
            _sessionToken = sessionToken;
        }

        public string SessionToken
        {
            get { return _sessionToken; }
        }

        public override bool IsSynchronous()
        {
            return false;
        }

        /// <summary>
        /// A new dictionary is built on each call, so callers may change it freely. It holds one
        /// entry, the token under the inherited PARAMETER_SESSION_ID key.
        /// </summary>
        public override Dictionary<string, string> GetRequestParameterMap()
        {
            var parameterMap = new Dictionary<string, string>();
            parameterMap[PARAMETER_SESSION_ID] = _sessionToken;
            return parameterMap;
        }
    }
}
