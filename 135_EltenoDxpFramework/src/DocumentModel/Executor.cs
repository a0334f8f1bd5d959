using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A delegate that defines code that can be executed in a transaction.
    /// </summary>
    /// <remarks>
    /// This delegate is used as argument to some methods and is used to define code
    /// that will be executed between a successful creation and disposal of a transaction.
    /// <para></para>
    /// As an example, if the methods <see cref="ITransactions.ExecuteInvisibleTransaction"/>,
    /// <see cref="ITransactions.ExecuteTransaction"/> or <see cref="INode.InternalTransaction(Executor)"/>
    /// is called, the registered executor delegate code will be executed inside the transaction.
    /// </remarks>
    [ApiVersion("2.0")]
    public delegate void Executor();
}
