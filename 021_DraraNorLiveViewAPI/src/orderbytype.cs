namespace DraraNor.LiveView.API
{
    public class orderbytype
    {
    }
}
