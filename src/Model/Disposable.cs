/*
 * Base class that lets subclasses dispose exactly once. Dispose or the finalizer moves a shared
 * status from Running to Disposing to Finished using atomic compare-exchange. As a result, the
 * override hooks run at most once even when threads or the finalizer race. Subclasses override the
 * two hooks and call ThrowIfDisposed to guard their members.
 */
using System;
using System.Threading;

namespace NationalInstruments.WebConfiguration.Model.Core
{
    [Serializable]
    public class Disposable : IDisposable
    {
        private int _disposeStatus;

        protected Disposable()
        {
            _disposeStatus = (int)DisposeType.Running;
        }

        ~Disposable()
        {
            Dispose(false);
        }

        public bool IsDisposed => _disposeStatus == (int)DisposeType.Finished;

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            Dispose(true);

            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only the caller that swaps Running for Disposing goes on; any concurrent or later
            // call sees another value and returns.
            if (Interlocked.CompareExchange(
                ref _disposeStatus,
                (int)DisposeType.Disposing,
                (int)DisposeType.Running
            ) != (int)DisposeType.Running)
            {
                return;
            }

            // The managed hook runs only from Dispose, never from the finalizer.
            if (disposing)
            {
                // Dispose managed resources.
                DisposeManagedResources();
            }

            // Dispose unmanaged resources.
            DisposeUnmanagedResources();

            Interlocked.CompareExchange(
                ref _disposeStatus,
                (int)DisposeType.Finished,
                (int)DisposeType.Disposing
            );
        }

        protected void ThrowIfDisposed()
        {
            // IsDisposed is true only at Finished, so nothing is thrown while disposal is still in
            // progress.
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        protected virtual void DisposeManagedResources()
        {
        }

        protected virtual void DisposeUnmanagedResources()
        {
        }
    }
}
