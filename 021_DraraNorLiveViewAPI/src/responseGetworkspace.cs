namespace DraraNor.LiveView.API
{
    public class responseGetworkspace
    {
    }
}
