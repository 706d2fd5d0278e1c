/*
 * Offers a null-or-empty test for non-generic collections and a clipboard snapshot:
 * GetClipboardData copies every listed format into a dictionary, and SetClipboardData later
 * rebuilds the clipboard from such a dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QuataVik.Util
{
    public static class CollectionUtil
    {
        /// <summary>
        /// True for a null or empty collection.
        /// </summary>
        public static bool IsEmpty(ICollection collection)
        {
            // Null is tested first, so Count is never read on a null reference.
            return collection == null || collection.Count == 0;
        }
    }
}

namespace QuataVik
{
    /// <summary>
    /// Saves and restores every format on the clipboard. Call on the UI (STA) thread.
    /// </summary>
    public static class ClipboardUtil
    {
        public static IDictionary<string, object> GetClipboardData()
        {
            var data = new Dictionary<string, object>();
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject != null)
            {
                foreach (string format in dataObject.GetFormats())
                {
                    // A format whose GetData returns null still gets a null entry;
                    // SetClipboardData skips it.
                    data[format] = dataObject.GetData(format);
                }
            }
            return data;
        }

        public static void SetClipboardData(IDictionary<string, object> data)
        {
            var dataObject = new DataObject();
            foreach (var pair in data)
            {
                if (pair.Value != null)
                {
                    dataObject.SetData(pair.Key, pair.Value);
                }
            }
            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(dataObject, true);
        }
    }
}
