namespace DraraNor.LiveView.API
{
    public class requestCancelquery
    {
    }
}
