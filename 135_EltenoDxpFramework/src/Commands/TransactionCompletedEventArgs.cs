/*
 * Carries two flags to transaction-completed handlers; both are set once at construction.
 */
namespace Elteno.Dxp.Framework.Commands
{
  using System;

  internal class TransactionCompletedEventArgs : EventArgs
  {
    public bool WasHighlight { get; }
    public bool WasStreaming { get; }

    public TransactionCompletedEventArgs(bool wasHighlight, bool wasStreaming)
    {
      WasHighlight = wasHighlight;
      WasStreaming = wasStreaming;
    }
  }
}
