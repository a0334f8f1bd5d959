namespace Composite.Data.CompositeClient
{
	public class CompositeParameter
	{
	}
}
