namespace DraraNor.SB
{
    /// <summary>
    /// Marks a factory or converter that may be registered in a <see cref="DataTypeRegistry{T}"/>;
    /// DataTypeRegistry.Register refuses any factory that does not implement it.
    /// </summary>
    public interface DataTypeRegistryFunctor
    {
    }
}
