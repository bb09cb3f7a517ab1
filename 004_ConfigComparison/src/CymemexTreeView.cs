using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ConfigComparison
{
    /// <summary>
    /// TreeView whose vertical and horizontal scrolling is followed by the tree views linked to it,
    /// so the two configuration trees of the comparison window scroll together row by row. The link
    /// works both ways when the other tree is a CymemexTreeView too.
    /// </summary>
    public class CymemexTreeView : TreeView
    {
        private const int WM_HSCROLL = 0x114;
        private const int WM_VSCROLL = 0x115;
        private const int WM_MOUSEWHEEL = 0x20A;
        private const int SB_HORZ = 0;
        private const int SB_VERT = 1;
        private const int SB_THUMBPOSITION = 4;

        private readonly List<TreeView> linkedTreeViews = new List<TreeView>();

        /// <summary>
        /// True while this tree is being scrolled to follow a linked one, so the move is not sent
        /// back.
        /// </summary>
        private bool following = false;

        [DllImport("user32.dll")]
        private static extern int GetScrollPos(IntPtr hWnd, int nBar);

        [DllImport("user32.dll")]
        private static extern int SetScrollPos(IntPtr hWnd, int nBar, int nPos, bool bRedraw);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public void AddLinkedTreeView(TreeView treeView)
        {
            if (treeView == null || treeView == this || linkedTreeViews.Contains(treeView))
            {
                return;
            }
            linkedTreeViews.Add(treeView);

            CymemexTreeView other = treeView as CymemexTreeView;
            if (other != null)
            {
                other.AddLinkedTreeView(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (!following && (m.Msg == WM_VSCROLL || m.Msg == WM_HSCROLL || m.Msg == WM_MOUSEWHEEL) && IsHandleCreated)
            {
                int vertical = GetScrollPos(Handle, SB_VERT);
                int horizontal = GetScrollPos(Handle, SB_HORZ);

                foreach (TreeView linked in linkedTreeViews)
                {
                    if (!linked.IsHandleCreated)
                    {
                        continue;
                    }
                    CymemexTreeView other = linked as CymemexTreeView;
                    if (other != null)
                    {
                        other.following = true;
                    }
                    try
                    {
                        ScrollTo(linked, SB_VERT, WM_VSCROLL, vertical);
                        ScrollTo(linked, SB_HORZ, WM_HSCROLL, horizontal);
                    }
                    finally
                    {
                        if (other != null)
                        {
                            other.following = false;
                        }
                    }
                }
            }
        }

        private static void ScrollTo(TreeView treeView, int bar, int message, int position)
        {
            if (GetScrollPos(treeView.Handle, bar) == position)
            {
                return;
            }
            SetScrollPos(treeView.Handle, bar, position, true);
            // The thumb position travels in the high word of wParam.
            SendMessage(treeView.Handle, message, (IntPtr)(SB_THUMBPOSITION | (position << 16)), IntPtr.Zero);
        }
    }
}
