using System;
using System.Threading;

namespace Solvario {
    /// <summary>
    /// We opted to use ReaderWriterLockSlim over the slower but more recursion-friendly ReaderWriterLock.
    /// </summary>
    public class RWLock : ReaderWriterLockSlim {
        /// <summary>
        /// The parameterless form allows recursion, so a thread already holding this lock may take
        /// it again; each entry still needs its own exit.
        /// </summary>
        public RWLock() : base(LockRecursionPolicy.SupportsRecursion) { }

        public RWLock(bool recursion) : base(recursion ? LockRecursionPolicy.SupportsRecursion
                                                      : LockRecursionPolicy.NoRecursion) { }

        public RWLock(LockRecursionPolicy recursion) : base(recursion) { }

        /// <summary>
        /// Each guard enters its lock in its constructor and exits it in Dispose, so it should be
        /// taken in a using statement and disposed exactly once.
        /// </summary>
        public ReadGuard Read() => new ReadGuard(this);
        public WriteGuard Write() => new WriteGuard(this);
        /// <summary>
        /// Only one thread at a time may hold the upgradeable lock, though readers may still run
        /// beside it.
        /// </summary>
        public UpgradeableGuard Upgradeable() => new UpgradeableGuard(this);

        /// <summary>
        /// For times when the default time-outs need to change. Each attempts to aquire a specific kind of lock.
        /// </summary>
        public ReadGuard Read(int tmo) { return new ReadGuard(this, tmo); }
        /// <summary>
        /// A timed guard throws SynchronizationLockException when the lock is not gained in time,
        /// so the using body never runs without the lock.
        /// </summary>
        public WriteGuard Write(int tmo) { return new WriteGuard(this, tmo); }
        public UpgradeableGuard Upgradable(int tmo) { return new UpgradeableGuard(this, tmo); }

        /// <summary>
        /// For times when the default time-outs need to change. Each attempts to aquire a specific kind of lock.
        /// </summary>
        public ReadGuard Read(TimeSpan tmo) { return new ReadGuard(this, tmo); }
        public WriteGuard Write(TimeSpan tmo) { return new WriteGuard(this, tmo); }
        public UpgradeableGuard Upgradable(TimeSpan tmo) { return new UpgradeableGuard(this, tmo); }

        // These structs are returned by the RWLock object for use in a 'using' operation. e.g
        // 
        // using(mylock.Read()) { // will enter a read lock and exit the lock when the block is exited.
        // 
        // }

        /// <summary>
        /// For times where locking is needed but no changes (writes) will be made. Prevents all other threads
        /// from writing, but allows other read requests.
        /// </summary>
        public readonly struct ReadGuard : IDisposable {
            private readonly ReaderWriterLockSlim sync;

            public ReadGuard(ReaderWriterLockSlim sync) {
                (this.sync = sync).EnterReadLock();
            }

            /// <summary>
            /// Gain a locks with specific time-outs.
            /// </summary>
            public ReadGuard(ReaderWriterLockSlim sync, int tmo) {
                // The field is set before the attempt, but when the attempt fails the constructor
                // throws, so no guard exists and Dispose never runs; nothing is left to release.
                this.sync = sync;
                if(!sync.TryEnterReadLock(tmo)) {
                    throw new SynchronizationLockException("Read Lock not aquired in time");
                }
            }

            public ReadGuard(ReaderWriterLockSlim sync, TimeSpan tmo) {
                this.sync = sync;
                if(!sync.TryEnterReadLock(tmo)) {
                    throw new SynchronizationLockException("Read Lock not aquired in time");
                }
            }

            /// <summary>
            /// Exiting from a thread that did not enter, or exiting twice, throws
            /// SynchronizationLockException.
            /// </summary>
            public void Dispose() {
                sync.ExitReadLock();
            }
        }
        public readonly struct WriteGuard : IDisposable {
            private readonly ReaderWriterLockSlim sync;

            public WriteGuard(ReaderWriterLockSlim sync) {
                (this.sync = sync).EnterWriteLock();
            }
            public WriteGuard(ReaderWriterLockSlim sync, int tmo) {
                this.sync = sync;
                if(!sync.TryEnterWriteLock(tmo)) {
                    throw new SynchronizationLockException("Write Lock not aquired in time");
                }
            }

            public WriteGuard(ReaderWriterLockSlim sync, TimeSpan tmo) {
                this.sync = sync;
                if(!sync.TryEnterWriteLock(tmo)) {
                    throw new SynchronizationLockException("Write Lock not aquired in time");
                }
            }

            public void Dispose() {
                sync.ExitWriteLock();
            }
        }


        /// <summary>
        /// Holds an upgradeable read lock.
        /// </summary>
        public readonly struct UpgradeableGuard : IDisposable {
            private readonly ReaderWriterLockSlim sync;

            /// <summary>
            /// Inside this guard a write guard may be taken to upgrade; it must be disposed before
            /// this one.
            /// </summary>
            public UpgradeableGuard(ReaderWriterLockSlim sync) {
                (this.sync = sync).EnterUpgradeableReadLock();
            }

            public UpgradeableGuard(ReaderWriterLockSlim sync, int tmo) {
                this.sync = sync;
                if(!sync.TryEnterUpgradeableReadLock(tmo)) {
                    throw new SynchronizationLockException("Lock not aquired in time");
                }
            }
            public UpgradeableGuard(ReaderWriterLockSlim sync, TimeSpan tmo) {
                this.sync = sync;
                if(!sync.TryEnterUpgradeableReadLock(tmo)) {
                    throw new SynchronizationLockException("Lock not aquired in time");
                }
            }
            public void Dispose() {
                sync.ExitUpgradeableReadLock();
            }
        }

    }

}
