using System;
using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// Extension forms of the OutlookUtil checks, which accept a null form (e.g. a collected
    /// weakThis.Target), and the forms' shared text lookup.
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

        /// <summary>
        /// The labels and buttons placed directly on the form hold resource keys as their text;
        /// each takes the text of its key.
        /// </summary>
        public static void RefreshLabelAndButtonTexts(this Control form)
        {
            foreach (Control control in form.Controls)
            {
                if (control is Label || control is Button)
                {
                    control.Text = Globals.ThisAddIn.GetResourceString(control.Text);
                }
            }
        }

        /// <summary>
        /// For SDK answers, which arrive on the pipe thread: runs action on the thread of the form
        /// weakThis holds, unless the form is gone by then (the weakThis + FormInvokeRequired +
        /// BeginInvoke + FormDisposed pattern of LoginProcessForm).
        /// </summary>
        public static void BeginInvokeOnForm<T>(this WeakReference weakThis, Action<T> action) where T : Form
        {
            T strongThis = weakThis.Target as T;
            if (strongThis.FormInvokeRequired())
            {
                strongThis.BeginInvoke(new Action(() =>
                {
                    T strongThis2 = weakThis.Target as T;
                    if (!strongThis2.FormDisposed())
                    {
                        action(strongThis2);
                    }
                }));
            }
        }
    }
}
