namespace Composite.Data.CompositeClient
{
	public class CompositeDataReaderMetaData
	{
	}
}
