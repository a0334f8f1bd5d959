namespace DraraNor.LiveView.API.Impl
{
    internal class WebServiceQuery
    {
    }
}
