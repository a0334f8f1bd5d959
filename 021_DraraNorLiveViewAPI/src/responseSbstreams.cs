namespace DraraNor.LiveView.API
{
    public class responseSbstreams
    {
    }
}
