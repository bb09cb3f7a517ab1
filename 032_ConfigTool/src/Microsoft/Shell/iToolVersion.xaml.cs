/*
 * Shows the program's version in a small window, and holds a native helper that splits a command
 * line into arguments. The iToolVersion constructor centres the window, sets its owner, reads the
 * executing assembly's version and writes it into the VersionText label. DumpFile2CanvasAsText
 * reads a text file line by line and draws three chosen lines as labelled TextBlocks on a canvas,
 * each lower than the one before. NativeMethods.CommandLineToArgvW calls the shell splitter,
 * copies each argument into a managed string, and then frees the native block.
 */
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;

namespace Microsoft.Shell
{
    [System.Security.SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        /// <summary>
        /// Imports the shell routine that turns a Unicode command line into a native array of
        /// string pointers and reports the count through numArgs; LocalFree must release that
        /// array.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "CommandLineToArgvW", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern System.IntPtr _CommandLineToArgvW(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] string cmdLine,
            out int numArgs);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern System.IntPtr _LocalFree(System.IntPtr hMem);

        /// <summary>
        /// Returns the arguments as managed strings. Each string is copied out before the finally
        /// block frees the native array, so the result does not depend on native memory.
        /// </summary>
        public static string[] CommandLineToArgvW(string cmdLine)
        {
            System.IntPtr argv = System.IntPtr.Zero;
            try
            {
                int numArgs = 0;
                argv = _CommandLineToArgvW(cmdLine, out numArgs);
                // A zero pointer means the split failed, and the exception reaches the caller
                // after the finally block has run.
                if (argv == System.IntPtr.Zero)
                {
                    throw new System.ComponentModel.Win32Exception();
                }
                string[] result = new string[numArgs];
                for (int i = 0; i < numArgs; ++i)
                {
                    // Each entry is one pointer wide, so argument i starts at i times the pointer
                    // size; for i = 2 in a 64-bit process the offset is 16 bytes.
                    System.IntPtr currArg = System.Runtime.InteropServices.Marshal.ReadIntPtr(argv, i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(System.IntPtr)));
                    result[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(currArg);
                }

                return result;
            }
            finally
            {
                // Runs on success and on failure alike, and only after every argument string has
                // been copied into result.
                _LocalFree(argv);
            }
        }

        public delegate System.IntPtr MessageHandler(WM uMsg, System.IntPtr wParam, System.IntPtr lParam, out bool handled);
    }
}

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for iToolVersion.xaml
    /// </summary>
    public partial class iToolVersion : Window
    {
        public iToolVersion()
        {
            this.InitializeComponent();

            Point xy = new Point(50, 120); // X - Y

            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Owner = GlobalVariables.MainWindow;

            // Mostrar la String de version de la Herramienta //
            string VersPrg = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            ShowPrgVersionAtCanvasAsText(VersionText, VersPrg, xy);
        }

        /// <summary>
        /// Writes the specified text file to the different given writable data channels
        /// </summary>
        /// <param name="canvDest"></param>
        /// <param name="FileName"></param>
        /// <param name="zeroRef"></param>
        public static void DumpFile2CanvasAsText(Canvas canvDest, string FileName, Point zeroRef)
        {
            int contLineas = 0;
            bool yafin = false;

            try
            {
                StreamReader textReader = new StreamReader(File.OpenRead(FileName));
                string LineaImpresat;

                do
                {
                    // The counter goes up before each read, so it holds the 1-based number of the
                    // line just read.
                    contLineas++;

                    LineaImpresat = textReader.ReadLine();

                    // Salto de linea filtrado //
                    switch (contLineas)
                    {
                        case 4:
                        case 10:
                        case 12:
                            {
                                //************ bloque edicion de la textblock *************/
                                TextBlock textBlock = new TextBlock();
                                textBlock.Foreground = Brushes.DarkBlue;
                                textBlock.FontFamily = new FontFamily("Courier New");
                                textBlock.FontSize = 11;
                                textBlock.FontWeight = FontWeights.Bold;
                                canvDest.Children.Add(textBlock);
                                // All three blocks share the same left edge and are placed at 20,
                                // 50 and 80 units below zeroRef.Y.
                                Canvas.SetLeft(textBlock, zeroRef.X + 0);
                                switch (contLineas)
                                {
                                    case 4:
                                        textBlock.Text = "SVN Version  : " + LineaImpresat;  // Revision Hash
                                        Canvas.SetTop(textBlock, zeroRef.Y + 20);
                                        break;

                                    case 10:
                                        // Every 'Z' and 'T' becomes a space, and the text is cut
                                        // at the first '.'; for example "12T34.5Z" becomes "12
                                        // 34.5 " and then "12 34".
                                        string FechaRev = LineaImpresat.Replace('Z', ' ');
                                        LineaImpresat = FechaRev.Replace('T', ' ');
                                        // If the line has no '.', IndexOf returns -1, Substring
                                        // throws, and the catch ends the method.
                                        int ptoindx = LineaImpresat.IndexOf('.');
                                        FechaRev = LineaImpresat.Substring(0, ptoindx);
                                        textBlock.Text = "Revision Date: " + FechaRev;
                                        Canvas.SetTop(textBlock, zeroRef.Y + 50);
                                        break;

                                    case 12:
                                        textBlock.Text = "Author       : " + LineaImpresat;
                                        Canvas.SetTop(textBlock, zeroRef.Y + 80);
                                        yafin = true;
                                        break;
                                }
                                break;
                                //********** end of bloque edicion de la textblock ********************/
                            }
                    }
                }
                while ((LineaImpresat != null) && (yafin == false));

                textReader.Close();
            }
            catch
            {
                return;
            }
            return;
        }

        /// <summary>
        /// Escribe la muestra de la version
        /// </summary>
        /// <param name="versionTxt"></param>
        /// <param name="versStr"></param>
        /// <param name="zeroRef"></param>
        public static void ShowPrgVersionAtCanvasAsText(Label versionTxt, string versStr, Point zeroRef)
        {
            //************ bloque edicion de la textblock *************/
            versionTxt.FontFamily = new FontFamily("Courier New");
            versionTxt.FontSize = 14;
            versionTxt.FontWeight = FontWeights.Bold;
            versionTxt.Foreground = Brushes.DarkRed;
            versionTxt.SnapsToDevicePixels = true;
            versionTxt.Content = versStr;
            //********** end of bloque edicion de la textblock ********************/

            return;
        }

        #region mouse func

        /// <summary>
        /// Metodos para mover la ventana, utilizado en todos los windows del programa
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveWindowMgr(object sender, MouseButtonEventArgs e)
        {
            // A Window sender drags this window, and a Canvas sender drags its parent window. Any
            // other sender is ignored.
            if (sender is Window)
                this.DragMove();
            else
            {
                if (sender is Canvas)
                {
                    ((sender as Canvas).Parent as Window).DragMove();
                }
            }
        }

        #endregion mouse func

        /// <summary>
        /// Has no effect; it returns at once.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            return;
        }
    }
}
