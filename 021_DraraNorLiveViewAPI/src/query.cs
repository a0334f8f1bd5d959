namespace DraraNor.LiveView.API
{
    public class query
    {
    }
}
