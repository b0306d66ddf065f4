/*
 * Runs Dispose(bool) at most once, from whichever of Dispose or the finalizer first switches
 * disposeState atomically away from 0.
 */
using System;
using System.Threading;

namespace Solvario
{
    /// <summary>
    /// Abstract base class implementing the IDisposable pattern
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        /// <summary>
        /// 0 while live, 1 after Dispose, -1 after finalization.
        /// </summary>
        private int disposeState = 0;

        protected abstract void Dispose(bool disposing);

        public bool IsDisposed => disposeState != 0;
        protected bool IsDisposing => disposeState > 0;
        protected bool IsFinalizing => disposeState < 0;

        ~Disposable()
        {
            // Losing the switch means Dispose already ran, so the finalizer does nothing.
            if (Interlocked.CompareExchange(ref disposeState, -1, 0) != 0)
                return;
            Dispose(false);
        }

        public void Dispose()
        {
            if (Interlocked.CompareExchange(ref disposeState, 1, 0) != 0)
                return;
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected Disposable() : base()
        {
        }
    }
}
