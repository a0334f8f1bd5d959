/*
 * Carries a user name and password that are fixed at construction. The shorter constructors chain
 * to the two-argument one, so any value they omit becomes null.
 */
namespace Elteno.Dxp.Data.Import
{
    class InformationModelCredentials
    {
        public InformationModelCredentials()
            : this(null, null)
        { }


        public InformationModelCredentials(string userName)
            : this(userName, null)
        { }


        public InformationModelCredentials(string userName, string password)
        {
            Username = userName;
            Password = password;
        }


        public string Username
        {
            get;
            // The private setter means only the constructors assign these values.
            private set;
        }


        public string Password
        {
            get;
            private set;
        }
    }
}
