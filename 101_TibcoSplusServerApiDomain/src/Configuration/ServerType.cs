namespace Tibco.SplusServer.Api.Domain.Configuration
{
    /// <summary>
    /// This enum should stay in sync with the
    /// ServerType enum in the server code.
    /// </summary>
    public enum ServerType
    {
        [StringValue("Standard")]
        Standard,

        [StringValue("LocalAdapter")]
        LocalAdapter
    }
}
