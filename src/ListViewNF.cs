using System.Windows.Forms;

namespace QuataVik
{
    /// <summary>
    /// A ListView that paints without flicker: double buffered, and WM_ERASEBKGND is dropped.
    /// </summary>
    public class ListViewNF : ListView
    {
        public ListViewNF()
        {
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }

        /// <summary>
        /// Index of the first visible row; setting it scrolls that row to the top. Values outside
        /// the item range are ignored, so the designer's 0 on an empty list does nothing.
        /// </summary>
        public int ScrollPosition
        {
            get
            {
                // TopItem is only defined for the Details and List views.
                if ((View != View.Details && View != View.List) || TopItem == null)
                {
                    return 0;
                }
                return TopItem.Index;
            }
            set
            {
                if ((View == View.Details || View == View.List) && value >= 0 && value < Items.Count)
                {
                    TopItem = Items[value];
                }
            }
        }

        protected override void OnNotifyMessage(Message m)
        {
            // 0x14 is WM_ERASEBKGND.
            if (m.Msg != 0x14)
            {
                base.OnNotifyMessage(m);
            }
        }
    }
}
