using System;
using System.Runtime.InteropServices;

namespace ConfigTool
{
    /// <summary>
    /// Proporciona acceso a funciones del sistema (DLL) que permiten asignar la salida estádar de consola y activar el edit mode
    /// </summary>
    public static class ConsoleModeFuntions
    {
        [DllImport("kernel32.dll")]
        public static extern bool AttachConsole(int dwProcessId);
        /// <summary>
        /// Passed to AttachConsole as the process id so the process attaches to the console of the
        /// process that started it.
        /// </summary>
        public const int ATTACH_PARENT_PROCESS = -1;

        /* Permite acceder al canal de entrada estandar de la consola, va a ser utilizado por APIs Win32 */
        private const int STD_INPUT_HANDLE = -10;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GetStdHandle(int nStdHandle);
        [DllImport("kernel32.dll")]
        private static extern bool GetConsoleMode(IntPtr hConsoleHandle,out uint lpMode);
        [DllImport("kernel32.dll")]
        private static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);


        private static System.IO.TextWriter _consoleStandardOutput = null;

        /// <summary>
        /// Obtiene o fija el editor de texto estándar para la aplicación
        /// </summary>
        private static System.IO.TextWriter ConsoleStandardOutput {
            // Every read overwrites the saved writer with whatever Console.Out is now, so code
            // that needs the saved writer must read the field, not this property.
            get { 
            _consoleStandardOutput = System.Console.Out;
            return _consoleStandardOutput;
            } set { Console.SetOut( value); }
        }

        public static void SetConsoleStandarOutput()
        {
            // Reads the field directly. Reading the property here would first replace the saved
            // writer with the current StringWriter. It restores the writer captured by
            // SetConsoleOutputAndDisableEditMode, so that must run first.
            ConsoleStandardOutput = _consoleStandardOutput;

        }

        /// <summary>
        /// Variable auxiliar donde se almacena el valor que tiene el modo de consola
        /// </summary>
        private static uint ConsoleMode { get; set; }
        
        /// <summary>
        /// Asigna la salidad estándar de la consola a String en lugar de a textoverbose
        /// Desactiva el quick-edit mode (permite hacer texto selecciones con el cursor)
        /// </summary>
        public static void SetConsoleOutputAndDisableEditMode()
        {
            // Must come before SetOut. Swapping these would save the StringWriter instead of the
            // real console output.
            _consoleStandardOutput = ConsoleStandardOutput; 
            System.Console.SetOut(new System.IO.StringWriter());
            Console_disable_quick_edit();
        }
       

        /// <summary>
        /// Función que desactiva el QUICK_EDIT_MODE
        /// </summary>
        private static void Console_disable_quick_edit() {

            // Example: a mode of 0x0047 becomes 0x0007 after the mask and 0x0087 once
            // EXTENDED_FLAGS is added.
            uint console_mode = 0;
            IntPtr hconsole = GetStdHandle(STD_INPUT_HANDLE);

            // Reset so that a failed GetConsoleMode leaves 0, which Console_initial_mode treats as
            // nothing to restore.
            ConsoleMode = 0;

            // obtengo el modo actual de la consola
            if (GetConsoleMode(hconsole, out console_mode)) {

                // guardamos el modo inicial de la consola
                ConsoleMode = console_mode;
                
                // para desactivar el QuickEdit mode nos aseguramos que esta activado el
                // modo cursor extendido, en caso contrario no funcionará
                // con la mascara quitamos el bit QUICK_EDIT_MODE (0x0040)
                console_mode &= ~0x0040u;

                // Añadimos EXTENDED_FLAGS (0x0080) sin alterar el resto de parámetros
                console_mode |= 0x0080;

                // activamos los nuevos flags
                SetConsoleMode(hconsole, console_mode);
            }
        }

        /// <summary>
        /// Función de recuperación del modo inicial de la consola
        /// </summary>
        public static void Console_initial_mode() {
            
            // A saved mode of 0 is never written back, whether the read failed or the mode really
            // was 0.
            IntPtr hconsole = GetStdHandle(STD_INPUT_HANDLE);
            
            // recuperamos el modo inicial, si es diferente, se restituye
            if (ConsoleMode != 0) SetConsoleMode(hconsole, ConsoleMode);
        }


    }
}
