namespace DraraNor.LiveView.API
{
    public class schematypeField
    {
    }
}
