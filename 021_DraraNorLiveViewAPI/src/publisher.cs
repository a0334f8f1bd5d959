namespace DraraNor.LiveView.API
{
    public class publisher
    {
    }
}
