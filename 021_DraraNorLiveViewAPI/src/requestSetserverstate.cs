namespace DraraNor.LiveView.API
{
    public class requestSetserverstate
    {
    }
}
