namespace DraraNor.LiveView.API
{
    public class responseFetchqueryresultsEventEndaggmark
    {
    }
}
