namespace DraraNor.LiveView.API
{
    public class responseSetworkspace
    {
    }
}
