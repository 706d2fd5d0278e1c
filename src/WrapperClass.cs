using System;

namespace QuataVik
{
    /// <summary>
    /// Base of the wrappers that hold an Outlook object and its events; Closed tells the owner,
    /// by Id, that the wrapped object went away.
    /// </summary>
    internal abstract class WrapperClass
    {
        public event WrapperClosedDelegate Closed;

        public Guid Id { get; private set; }

        protected WrapperClass()
        {
            Id = Guid.NewGuid();
        }

        protected void OnClosed()
        {
            if (Closed != null)
                Closed(Id);
        }
    }
}
