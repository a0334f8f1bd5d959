namespace DraraNor.LiveView.API
{
    public class emptytype
    {
    }
}
