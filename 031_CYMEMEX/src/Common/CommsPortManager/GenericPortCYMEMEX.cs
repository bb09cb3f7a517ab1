using System;

namespace CYMEMEX.Common.CommsPortManager
{
    /// <summary>
    /// Clase abstracta que define las operaciones de la capa de comunicaciones de bajo nivel.
    /// </summary>
    public abstract class GenericPortCYMEMEX
    {
        /// <summary>
        /// Set by ReceiveFrame when the first Read of a frame returns, not when the byte reached
        /// the line. It is read back through GetTimeFirstChar.
        /// </summary>
        protected DateTime TimeFirstChar;
        // Delegate for display diagnostic information.
        protected WriteLineSupCnx fWriteLineSup;
        //Delegado para testar final de trama
        protected TestFinFrame fTestFinFrame;
        //Delegado para cancelar la conexion
        protected CancelarConexion fCancelarConexion;

        //contadores de comunicaciones
        protected uint num_bytes_tx;
        /// <summary>
        /// Counters accumulate for the life of the object and are never reset in these classes.
        /// Being uint in unchecked context, they wrap to zero after 4294967295.
        /// </summary>
        protected uint num_bytes_rx;
        protected uint num_tramas_tx;
        protected uint num_tramas_rx;
        protected uint num_tramas_rx_descartadas;
        protected uint num_tramas_rx_recortadas;

        /// <summary>
        /// Establece la configuración del puerto físico para poder comunicar el equipo.
        /// </summary>
        /// <returns>Indica si se ha podido abrir el puerto física de comunicaciones.</returns>
        public abstract bool OpenPort();

        /// <summary>
        /// Cierra el puerto físico de comunicaciones.
        /// </summary>
        public abstract void ClosePort();

        /// <summary>
        /// Transmite, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos a ser transmitida</param>
        public abstract void TransmitFrame(byte[] buf, int longitud);

        /// <summary>
        /// Lee, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos leida desde el puerto.</param>
        public abstract void ReceiveFrame(byte[] buf, out int longitud);

        /// <summary>
        /// Timeout interbloque de caracteres.
        /// Se establece como el Timeout de las opreaciones en el puerto (sockets o puerto serie)
        /// </summary>
        public int Timeout { get; set; }
        /// <summary>
        /// Whole-message limit in milliseconds. SerialPortCYMEMEX copies it into TimeoutRestoChars
        /// to bound a frame after its first byte.
        /// </summary>
        public int ToutMsg { get; set; }

        /// <summary>
        /// Tipo de Medio empleado en la comunicación.
        /// </summary>
        public TipoConexion TypeOfCommunication { get; set; }

        /// <summary>
        /// Último codigo de error recibido de la capa de PortManager
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// Constructor de la clase GenericPortCYMEMEX
        /// </summary>
        /// <param name="ntimeout">Timeout interbloque de caracteres</param>
        /// <param name="typeOfCommunication">Medio empleado en la comunicación</param>
        public GenericPortCYMEMEX(int ntimeout, TipoConexion typeOfCommunication, int ntimeoutMsg)
        {
            // Milliseconds. Serial ports use it as ReadTimeout, sockets as the stream ReadTimeout,
            // so it is also the wait for the first byte of a reply.
            Timeout = ntimeout;
            TypeOfCommunication = typeOfCommunication;
            ToutMsg = ntimeoutMsg;
        }

        /// <summary>
        /// Write-only. Subclasses call fWriteLineSup directly, in several places without a null
        /// check, so set this before OpenPort.
        /// </summary>
        public WriteLineSupCnx DelegadoTrazas
        {
            set
            {
                fWriteLineSup = new WriteLineSupCnx(value);
            }
        }

        //Metodo para establecer el delegado TestFinFrame
        public TestFinFrame DelegadoTestFinFrame
        {
            get { return fTestFinFrame; }
            set { fTestFinFrame = new TestFinFrame(value); }
        }


        //Obtiene el tiempo del primer caracter recibido
        public DateTime GetTimeFirstChar { get { return TimeFirstChar; } }

        /// <summary>
        /// Método para inicializar el delegado de la cancelacion de la conexion. Solo debe ser ejecutado
        /// durante la inicialización del objeto
        /// </summary>
        /// <param name="value">Delegado que canclea el proceso de comunicacion.</param>
        public CancelarConexion DelegadoCancelarConexion
        {
            set
            {
                fCancelarConexion = new CancelarConexion(value);
            }
        }

        /// <summary>
        /// Define el tipo de medio físico empleado en la comunicación.
        /// </summary>
        public enum TipoConexion
        {
            /// <summary>
            /// The shown classes set CNX_SERIAL for direct serial, CNX_RTC for the dial-up modem,
            /// and CNX_NET for both socket ports.
            /// </summary>
            CNX_NONE,
            CNX_SERIAL,
            CNX_RTC,
            CNX_PLC,
            CNX_NET,
        }
    }
}
