using System;
using System.IO.Ports;
using System.Threading;

namespace CYMEMEX.Common.CommsPortManager
{
    /// <summary>
    /// Clase que Define las operaciones de la capa de comunicaciones de bajo nivel sobre puerto serie
    /// </summary>
    public class SerialPortCYMEMEX : GenericPortCYMEMEX
    {
        /// <summary>
        /// Port is created only in OpenPort, so OpenPort must run before ClosePort, TransmitFrame
        /// or ReceiveFrame.
        /// </summary>
        public SerialPort Port;
        protected string SerialPort;
        protected int PortSpeed;
        protected Parity PortParity;
        protected int DataBits;
        protected StopBits StopBits;

        /// <summary>
        /// Timeout entre caracteres después de la recepción del primer caracter.
        /// </summary>
        public int TimeoutRestoChars { get; set; }

        /// <summary>
        /// Constructor de la clase SerialPortCYMEMEX.
        /// </summary>
        /// <param name="timeout">Timeout interbloque de caracteres</param>
        /// <param name="serialPort">Puerto serie éfisico del sistema: «COM1», «COM2»...</param>
        /// <param name="portSpeed">Velocidad de comunicación del puerto: 1200, 9600...</param>
        /// <param name="portParity">Tipo de paridad: ninguna, impar, pa.</param>
        /// <param name="dataBits">Número de bits de datos para cada carácter.</param>
        /// <param name="stopBits">Número de bits de parada para cada carácter</param>
        public SerialPortCYMEMEX(int timeout, string serialPort, int portSpeed, Parity portParity,
            int dataBits, StopBits stopBits, int msgTimeout)
            : base(timeout, TipoConexion.CNX_SERIAL, msgTimeout)
        {
            SerialPort = serialPort;
            PortSpeed = portSpeed;
            PortParity = portParity;
            DataBits = dataBits;
            StopBits = stopBits;

            // Bounds the total time after the first read of a frame, independent of the per-read
            // Timeout.
            TimeoutRestoChars = msgTimeout;
        }

        /// <summary>
        /// Establece la configuración del puerto físico para poder comunicar el equipo.
        /// </summary>
        public override bool OpenPort()
        {
            Port = new SerialPort(SerialPort, PortSpeed, PortParity, DataBits, StopBits);
            Port.WriteBufferSize = 300;
            Port.ReadBufferSize = 300;
            // Per-read wait. ReceiveFrame sets it again because ModemCYMEMEX.TransmitCommand
            // changes ReadTimeout.
            Port.ReadTimeout = this.Timeout;
            Port.WriteTimeout = 500;
            Port.DtrEnable = true;
            Port.RtsEnable = true;
            Port.Handshake = Handshake.None;

            //Si no es posible abrir el puerto serie se devuelve false
            try
            {
                // Open failures are caught below and reported only through the IsOpen result. The
                // discards drop bytes left from before this session so they are not taken as a
                // reply.
                Port.Open();
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (InvalidOperationException)
            {
            }
            catch (System.IO.IOException)
            {
            }
            return (Port.IsOpen);
        }

        /// <summary>
        /// Cierra el puerto físico de comunicaciones.
        /// </summary>
        public override void ClosePort()
        {
            if (Port.IsOpen)
            {
                Port.Close();
            }
        }

        /// <summary>
        /// Transmite, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos a ser transmitida.</param>
        /// <param name="longitud">numero de bytes del buffer que se van a transmitir</param>
        public override void TransmitFrame(byte[] buf, int longitud)
        {
            if (Port.IsOpen)
            {
                Port.Write(buf, 0, longitud);
            }
        }

        /// <summary>
        /// Lee, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos leida desde el puerto.</param>
        /// <param name="longitud">numero de bytes del buffer que se han leido</param>
        public override void ReceiveFrame(byte[] buf, out int longitud)
        {
            Port.ReadTimeout = Timeout;
            longitud = 0;
            try
            {
                bool esPrimerCaracter = false;
                // The loop ends when buf is full, the port closes, fTestFinFrame returns anything
                // but no_completado, or TimeoutRestoChars has passed since the first read.
                while (longitud < buf.Length)
                {
                    if (Port.IsOpen)
                    {
                        longitud += Port.Read(buf, longitud, (buf.Length - longitud));
                        if (!esPrimerCaracter)
                        {
                            // Marks the first Read that returned, so the TimeoutRestoChars window
                            // starts here.
                            TimeFirstChar = DateTime.Now;
                            esPrimerCaracter = true;
                        }

                        //Verification of the end of the frame
                        if (fTestFinFrame != null)
                        {
                            StatusLeido status;
                            status = fTestFinFrame(buf, longitud, 0);

                            if (status != StatusLeido.no_completado)
                            {
                                break;
                            }
                        }
                        // Example: with TimeoutRestoChars 2000, a frame still incomplete 2 s after
                        // its first read returns with the bytes gathered so far.
                        if ((DateTime.Now - TimeFirstChar).TotalMilliseconds > TimeoutRestoChars)
                            break;
                    }
                    else break;
                }
            }
            catch (TimeoutException)
            {
                // longitud keeps any bytes read before the timeout. ErrorCode 1 is the only error
                // this method reports.
                ErrorCode = (int)ErroresComms.TIMEOUT;
            }
            catch (System.IO.IOException)
            {
            }
        }

        private void ReadSerialPortEvent(byte[] rxBuf, out int longitud)
        {
            int bufferSize = 4096;
            byte[] userDataBuffer = new byte[bufferSize];
            Action kickoffRead = null;

            if (Port.IsOpen)
            {
                kickoffRead = delegate ()
                {
                    if (Port.IsOpen)
                    {
                        try
                        {
                            Port.BaseStream.BeginRead(userDataBuffer, 0, userDataBuffer.Length, delegate (IAsyncResult ar)
                            {
                                try
                                {
                                    if (Port.IsOpen)
                                    {
                                        int actualLength = Port.BaseStream.EndRead(ar);
                                        int pendingLength = Port.BytesToRead;
                                        rxBuf = new byte[actualLength];
                                        System.Buffer.BlockCopy(userDataBuffer, 0, rxBuf, 0, actualLength);
                                    }
                                }
                                catch (System.IO.IOException)
                                { }

                                kickoffRead();
                            }, null);
                        }
                        catch (Exception) { }
                    }
                };
                kickoffRead();
            }
            longitud = rxBuf.Length;
        }
    }//class SERIALPORT
}
