namespace DraraNor.LiveView.API
{
    /// <summary>
    /// An authentication method for a LiveView connection (basic, Kerberos/NTLM, bearer); set it
    /// as ConnectionConfig.Authentication.
    /// </summary>
    public interface ILiveViewAuth
    {
    }
}
