namespace DraraNor.LiveView.API
{
    public class responseFetchqueryresultsEventTupleremoved
    {
    }
}
