namespace DraraNor.LiveView.API
{
    public class responseCancelquery
    {
    }
}
