namespace DraraNor.LiveView.API
{
    public class requestClosepublisher
    {
    }
}
