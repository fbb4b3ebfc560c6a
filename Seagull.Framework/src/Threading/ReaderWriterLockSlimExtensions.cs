namespace Seagull.Framework.Threading
{
    using System;
    using System.Threading;

    /// <summary>
    /// Takes a lock for a using block: the lock is released when the returned object is disposed.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable ObtainReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterReadLock();
            return new LockReleaser(readerWriterLock.ExitReadLock);
        }

        public static IDisposable ObtainUpgradeableReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterUpgradeableReadLock();
            return new LockReleaser(readerWriterLock.ExitUpgradeableReadLock);
        }

        public static IDisposable ObtainWriteLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterWriteLock();
            return new LockReleaser(readerWriterLock.ExitWriteLock);
        }

        private sealed class LockReleaser : IDisposable
        {
            private Action _release;

            public LockReleaser(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                // A second Dispose does nothing, so the lock is never exited twice.
                Action release = Interlocked.Exchange(ref _release, null);
                if (release != null)
                {
                    release();
                }
            }
        }
    }
}
