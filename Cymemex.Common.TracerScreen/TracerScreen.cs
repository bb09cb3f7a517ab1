using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;

namespace Cymemex.Common.TracerScreen
{
    /// <summary>
    /// Developer traces. Nothing is written while <see cref="enable"/> is false. WriteLine,
    /// WriteLineTime, WriteFunction and the high-precision timer go to System.Diagnostics.Trace
    /// (the debugger's output or any listener added), ConsoleWriteLine goes to the console.
    /// MeasureString is not a trace: it measures text for the report drawings.
    /// </summary>
    public static class TracerScreen
    {
        /// <summary>
        /// Tracing on or off; off by default. SacaTrazas switches it on. With tracing on, the
        /// recent-configurations menu also lists every entry with its time.
        /// </summary>
        public static bool enable;

        private static readonly Stopwatch timerAltaPrecision = new Stopwatch();

        private static readonly object lockMeasure = new object();
        private static Bitmap measureBitmap;
        private static Graphics measureGraphics;

        /// <summary>Text is measured with the font this many times larger, so hinting at tiny sizes
        /// does not distort the result, and scaled back.</summary>
        private const float MeasureScale = 100f;

        /// <summary>
        /// Switches tracing on (the editor's Ctrl+Insert).
        /// </summary>
        public static void SacaTrazas()
        {
            enable = true;
            Write(0, true, "TracerScreen: trazas activadas", null);
        }

        /// <summary>
        /// Writes the formatted text. Without arguments the text is written as it is, so braces in
        /// it need no escaping. Returns the formatted text, also while tracing is off (callers put
        /// it in their reports).
        /// </summary>
        public static string WriteLine(string format, params object[] args)
        {
            Write(0, false, format, args);
            return Format(format, args);
        }

        /// <summary>
        /// Writes the formatted text indented by one tab per level (nesting depth of the caller).
        /// </summary>
        public static void WriteLine(int level, string format, params object[] args)
        {
            Write(level, false, format, args);
        }

        /// <summary>
        /// Writes the formatted text after the current time (HH:mm:ss.fff).
        /// </summary>
        public static void WriteLineTime(string format, params object[] args)
        {
            Write(0, true, format, args);
        }

        /// <summary>
        /// Writes the formatted text to the console.
        /// </summary>
        public static void ConsoleWriteLine(string format, params object[] args)
        {
            if (!enable)
                return;
            Console.WriteLine(Format(format, args));
        }

        /// <summary>
        /// Writes the time and the calling method as Class.Method(); the class is taken from the
        /// caller's file name.
        /// </summary>
        public static void WriteFunction([CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "")
        {
            if (!enable)
                return;
            string fileName = filePath ?? string.Empty;
            fileName = fileName.Substring(fileName.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            int dot = fileName.IndexOf('.');
            string className = dot > 0 ? fileName.Substring(0, dot) : fileName;
            Write(0, true, (className.Length > 0 ? className + "." : string.Empty) + memberName + "()", null);
        }

        /// <summary>
        /// Starts (again from zero) the high-precision timer.
        /// </summary>
        public static void InicTimerAltaPrecision()
        {
            timerAltaPrecision.Restart();
        }

        /// <summary>
        /// Stops the high-precision timer and writes the time elapsed since InicTimerAltaPrecision,
        /// in milliseconds, with the calling method's name.
        /// </summary>
        public static void EndTimerAltaPrecision([CallerMemberName] string memberName = "")
        {
            timerAltaPrecision.Stop();
            double ms = timerAltaPrecision.ElapsedTicks * 1000.0 / Stopwatch.Frequency;
            Write(0, true, "{0}: {1:F3} ms", new object[] { memberName, ms });
        }

        /// <summary>
        /// Size of text drawn with the font, in the font's own unit (a 1.5 font gives sizes on the
        /// scale of a text 1.5 high). porcentage widens (or, negative, narrows) the width by that
        /// percentage: -10 gives 90 % of the measured width.
        /// </summary>
        public static SizeF MeasureString(string text, Font font, double porcentage = 0)
        {
            if (string.IsNullOrEmpty(text) || font == null)
                return SizeF.Empty;
            SizeF size;
            lock (lockMeasure)
            {
                if (measureGraphics == null)
                {
                    measureBitmap = new Bitmap(1, 1);
                    measureGraphics = Graphics.FromImage(measureBitmap);
                }
                measureGraphics.PageUnit = font.Unit == GraphicsUnit.World ? GraphicsUnit.Pixel : font.Unit;
                using (Font big = new Font(font.FontFamily, font.Size * MeasureScale, font.Style, font.Unit))
                using (StringFormat sf = (StringFormat)StringFormat.GenericTypographic.Clone())
                {
                    sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
                    size = measureGraphics.MeasureString(text, big, PointF.Empty, sf);
                }
            }
            return new SizeF((float)(size.Width / MeasureScale * (1 + porcentage / 100.0)), size.Height / MeasureScale);
        }

        private static void Write(int level, bool withTime, string format, object[] args)
        {
            if (!enable)
                return;
            StringBuilder sb = new StringBuilder();
            if (withTime)
                sb.Append(DateTime.Now.ToString("HH:mm:ss.fff")).Append(' ');
            if (level > 0)
                sb.Append('\t', level);
            sb.Append(Format(format, args));
            Trace.WriteLine(sb.ToString());
        }

        private static string Format(string format, object[] args)
        {
            if (format == null)
                return string.Empty;
            if (args == null || args.Length == 0)
                return format;
            return string.Format(format, args);
        }
    }
}
