namespace DraraNor.LiveView.API
{
    public class requestFetchpublisherstatus
    {
    }
}
