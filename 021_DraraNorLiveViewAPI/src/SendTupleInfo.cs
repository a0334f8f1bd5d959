namespace DraraNor.LiveView.API
{
    public class SendTupleInfo
    {
    }
}
