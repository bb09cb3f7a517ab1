/*
 * Prints a WPF element on a printer the user picks, shrinking it to fit the printable area inside
 * a margin and then restoring its normal layout. A private helper builds a print ticket from the
 * first local print queue, turning on collation, long-edge duplexing and dual-left stapling where
 * that queue supports them.
 */
using System;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ConfigToolCommons
{
    public static class PrinterMngr
    {
        private static PrintTicket GetPrintTicketFromPrinter()
        {
            LocalPrintServer PrintServer = new LocalPrintServer();
            System.Collections.IEnumerator localPrinterEnumerator = PrintServer.GetPrintQueues().GetEnumerator();
            PrintQueue prn;
            // Only the first enumerated queue is used; if there is none, null is returned.
            if (localPrinterEnumerator.MoveNext())
            {
                prn = (PrintQueue)localPrinterEnumerator.Current;
            }
            else
            {
                return null;
            }

            PrintTicket prnTkt = prn.DefaultPrintTicket;
            PrintCapabilities capabilities = prn.GetPrintCapabilities();
            if (capabilities.CollationCapability.Contains(System.Printing.Collation.Collated))
            {
                prnTkt.Collation = System.Printing.Collation.Collated;
            }

            if (capabilities.DuplexingCapability.Contains(Duplexing.TwoSidedLongEdge))
            {
                prnTkt.Duplexing = Duplexing.TwoSidedLongEdge;
            }

            if (capabilities.StaplingCapability.Contains(Stapling.StapleDualLeft))
            {
                prnTkt.Stapling = Stapling.StapleDualLeft;
            }

            return prnTkt;
        }

        public static void PrintVisual(FrameworkElement visual, string name)
        {
            double PAGE_MARGIN_MM = 20;
            //  show the page setup dialog and retrieve the result
            var pd = new PrintDialog { PageRangeSelection = PageRangeSelection.AllPages, UserPageRangeEnabled = false };
            // Cancelling the dialog returns before the element's layout is touched.
            if (pd.ShowDialog() != true) { return; }

            var capabilities = pd.PrintQueue.GetPrintCapabilities(pd.PrintTicket);

            //Get Printable area
            double minImageableExtent = Math.Min(capabilities.PageImageableArea.OriginWidth, capabilities.PageImageableArea.OriginHeight);

            // The margin is reduced by the smaller offset of the imageable area, and it never goes
            // below zero. Example: offsets 12 and 15 give 20 - 12 = 8 units per side.
            double MARGIN = Math.Max(0, PAGE_MARGIN_MM - minImageableExtent);

            //The desired height and widh of the SCD with the margin
            Size desiredSize = new Size(capabilities.PageImageableArea.ExtentWidth - (MARGIN * 2), capabilities.PageImageableArea.ExtentHeight - (MARGIN * 2));

            double MaxScale = 1;

            // The scale only ever shrinks, and the smaller ratio keeps the aspect ratio. Example:
            // a 600x900 area and an 800x600 element give min(0.75, 1.5) = 0.75.
            if ((desiredSize.Width < visual.ActualWidth) || (desiredSize.Height < visual.ActualHeight))
            {
                MaxScale = Math.Min(desiredSize.Width / visual.ActualWidth, desiredSize.Height / visual.ActualHeight);
            }

            // The unscaled size is captured so the layout can be restored after printing.
            Size oldSize = new Size(visual.ActualWidth, visual.ActualHeight);
            Size newSize = new Size(visual.ActualWidth * MaxScale, visual.ActualHeight * MaxScale);

            Point origin = new Point(capabilities.PageImageableArea.OriginWidth + MARGIN, capabilities.PageImageableArea.OriginHeight + MARGIN);

            visual.LayoutTransform = new ScaleTransform(MaxScale, MaxScale);

            // The layout has to be re-run after the transform is set, or the old size and position
            // would be printed.
            visual.Measure(newSize);
            visual.Arrange(new Rect(origin, newSize));

            // Print the visual with the given message
            pd.PrintVisual(visual, name);
            // The identity scale and a re-layout at the origin restore the on-screen size. This
            // runs only if printing returns normally.
            visual.LayoutTransform = new ScaleTransform(1, 1);
            visual.Measure(oldSize);
            visual.Arrange(new Rect(new Point(0, 0), oldSize));
        }
    }
}
