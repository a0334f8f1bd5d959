/*
 * Carries a username, password, validation result and error message for a credentials check.
 */
namespace Elteno.Dxp.Data.Access
{
    using Elteno.Dxp.Internal;

    [EltenoInternal]
    public class DataAdapterCredentialsValidationInfo
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string ErrorMessage { get; set; }

        public bool ValidCredentials { get; set; }
    }
}
