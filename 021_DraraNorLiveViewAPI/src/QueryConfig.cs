namespace DraraNor.LiveView.API
{
    public class QueryConfig
    {
    }
}
