/*
 * Adds the current user's name, domain and groups to a SQL parameter dictionary under fixed keys.
 * It returns false and leaves the dictionary untouched when no user information is available.
 */
namespace Elteno.Dxp.Data.Access
{
    using System.Collections.Generic;
    using log4net;
    using Elteno.Dxp.Data.Access.Query;

    internal sealed class PersonalizedParametersService : IPersonalizedParametersService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(PersonalizedParametersService));

        private readonly IClientInformationService clientInformation;
        
        public PersonalizedParametersService(IClientInformationService clientInformationService)
        {
            this.clientInformation = clientInformationService;
        }

        public bool TryProvideParameters(IDictionary<string, SqlParameterValue> parameters)
        {
            UserInformation userInformation;
            if (!this.clientInformation.TryGetCurrentUserInformation(out userInformation))
            {
                Logger.Warn("Failed to provide personalized parameters since no information about the current user is available.");
                return false;
            }

            // The indexer overwrites any existing entries with these keys. Name and domain are
            // wrapped as one-element arrays, while Groups is passed as its own collection of
            // values.
            parameters["current_user"] = new SqlParameterValue(DataValueType.String, null, new[] { userInformation.Name });
            parameters["current_user_domain"] = new SqlParameterValue(DataValueType.String, null, new[] { userInformation.Domain });
            parameters["current_groups"] = new SqlParameterValue(DataValueType.String, null, userInformation.Groups);

            return true;
        }
    }
}
