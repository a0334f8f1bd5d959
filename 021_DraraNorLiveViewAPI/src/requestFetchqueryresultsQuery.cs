namespace DraraNor.LiveView.API
{
    public class requestFetchqueryresultsQuery
    {
    }
}
