using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Extension forms of the OutlookUtil checks; both accept a null form (e.g. a collected
    /// weakThis.Target).
    /// </summary>
    public static class FormExtensions
    {
        /// <summary>
        /// True only for a live form whose handle belongs to another thread.
        /// </summary>
        public static bool FormInvokeRequired(this Form form)
        {
            return OutlookUtil.FormInvokeRequired(form);
        }

        /// <summary>
        /// True for a null or disposed form.
        /// </summary>
        public static bool FormDisposed(this Form form)
        {
            return OutlookUtil.FormDisposed(form);
        }
    }
}
