namespace DraraNor.LiveView.API
{
    public class tupletype
    {
    }
}
