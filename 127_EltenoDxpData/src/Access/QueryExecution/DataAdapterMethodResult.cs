/*
 * Wraps the outcome of a data adapter call as either content or a non-null DataAdapterError, so
 * that callers can branch on Successful or use AssertSuccessful to get the content or throw.
 */
namespace Elteno.Dxp.Data.Access.QueryExecution
{
  using global::Elteno.Dxp.Data.Access.Adapters;
  using global::Elteno.Dxp.Internal.Utilities;

  internal sealed class DataAdapterMethodResult<T>
  {
    private readonly T content;
    private readonly DataAdapterError error;

    public DataAdapterMethodResult(T content)
    {
      this.content = content;
      this.error = null;
    }

    /// <summary>
    /// A failed result keeps default(T) as its content, so Content must not be read without
    /// checking Successful first.
    /// </summary>
    public DataAdapterMethodResult(DataAdapterError error)
    {
      Robustness.ValidateArgumentNotNull(nameof(error), error);
      this.error = error;
      this.content = default(T);
    }

    public bool Successful => this.error == null;

    public T Content => this.content;

    public DataAdapterError Error => this.error;

    /// <summary>
    /// Turns a failed result into a DataAdapterException carrying the stored error; on success it
    /// returns the content unchanged.
    /// </summary>
    public T AssertSuccessful()
    {
      if (!this.Successful)
      {
        throw new DataAdapterException(this.error);
      }
      return this.Content;
    }
  }
}
