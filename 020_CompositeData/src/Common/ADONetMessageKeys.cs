namespace Composite.Data.Common
{
	/// <summary>
	/// Marks the classes that look up messages by the keys of ADONetMessageKeysFields. It holds no
	/// members: the keys themselves stand in ADONetMessageKeysFields.
	/// </summary>
	internal interface ADONetMessageKeys
	{
	}
}
