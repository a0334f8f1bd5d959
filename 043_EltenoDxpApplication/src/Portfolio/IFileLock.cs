/*
 * Lock contract: check availability or ownership, try to acquire, and release.
 */
namespace Elteno.Dxp.Application.Portfolio
{
    using log4net;

    interface IFileLock
    {
        bool CanGetLock { get; }
        bool HasLock { get; }
        void ReleaseLock();
        bool TryGetLock();
    }
}
