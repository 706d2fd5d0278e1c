/*
 * Guards a single holder with a named mutex. Lock succeeds only when no mutex of that name exists
 * yet and this call creates and owns one. Unlock releases and disposes that mutex.
 */
using System.Threading;
using System;

namespace QuataVik
{
    public class SingleLock
    {
        private Mutex _mutex = null;

        public SingleLock()
        {
        }

        public bool Lock(string name)
        {
            bool bNamedMutextExists = true;

            try
            {
                _mutex = Mutex.OpenExisting(name);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                bNamedMutextExists = false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }

            // An existing mutex means someone else holds the name, so the opened handle is
            // disposed and the lock is refused.
            if ( bNamedMutextExists )
            {
                _mutex.Dispose();
                _mutex = null;
                return false;
            }

            try
            {
                // initiallyOwned true takes ownership on creation, and any failure here makes Lock
                // return false.
                _mutex = new Mutex(true, name);
            }
            catch (Exception)
            {
                if (_mutex != null)
                    _mutex.Dispose();
                _mutex = null;
                return false;
            }

            return true;
        }

        public void Unlock()
        {
            if (_mutex != null)
            {
                // Mutex ownership belongs to a thread, so this must run on the thread that called
                // Lock.
                _mutex.ReleaseMutex();
                _mutex.Dispose();

                _mutex = null;
            }
        }


    }
}
