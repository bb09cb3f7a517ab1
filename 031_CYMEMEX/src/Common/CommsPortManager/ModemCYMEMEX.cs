using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using Cymemex.Common.ResourceLibrary;


namespace CYMEMEX.Common.CommsPortManager
{
    /// <summary>
    /// Clase que define las conexiones remotos sobre línea telefónica.
    /// </summary>
    /// 
    public class ModemCYMEMEX : SerialPortCYMEMEX
    {
        private readonly string telefono;
        private readonly string comandosAt;
        private bool modemConnected;

        //Codigo de respuesta del modem a la orden de conexion.
        public string CodigoRespuestaConexion { get; private set; }

        /// <summary>
        /// Constructor de la clase ModemCYMEMEX.
        /// </summary>
        /// <param name="timeout">Timeout interbloque de caracteres</param>
        /// <param name="serialPort">Puerto serie éfisico del sistema: «COM1», «COM2»...</param>
        /// <param name="portSpeed">Velocidad de comunicación del puerto: 1200, 9600...</param>
        /// <param name="portParity">Tipo de paridad: ninguna, impar, pa.</param>
        /// <param name="dataBits">Número de bits de datos para cada carácter.</param>
        /// <param name="stopBits">Número de bits de parada para cada carácter</param>
        public ModemCYMEMEX(int timeout, string serialPort, int portSpeed, Parity portParity,
            int dataBits, StopBits stopBits, string tel, string comat, int timeoutMsg)
            : base(timeout, serialPort, portSpeed, portParity, dataBits, stopBits, timeoutMsg)
        {
            // Dial number and optional extra AT commands, both sent during OpenPort.
            this.telefono = tel;
            this.comandosAt = comat;
            TypeOfCommunication = TipoConexion.CNX_RTC;
            this.Timeout = timeout;

            // Created at construction. An I/O error from CreateDirectory propagates out of the
            // constructor.
            string path2 = GlobalVariables.LocalAppDataTempFolder + @"files\logs\logmodem"; //Ruta completa con todas las subcarpetas//
            if (!System.IO.Directory.Exists(path2))
            {
                System.IO.Directory.CreateDirectory(path2);
            }
        }
        
        /// <summary>
        /// Comprueba si se puede enviar el comando AT al modem conectado al puerto especificado
        /// </summary>
        /// <returns>true si EL MODEM RESPONDE OK</returns>
        public bool TestPort()
        {
            // base.OpenPort only opens the serial line, with no dialling. modemConnected stays
            // false, so ClosePort sends no hang-up.
            var result = base.OpenPort();
            if (result)
                result = TransmitCommand("at\r\n", null, "OK");
            ClosePort();
            return result;
        }

        /// <summary>
        /// Establece la configuración de linea telefónica..
        /// </summary>
        public override bool OpenPort()
        {
            bool result = base.OpenPort();
            if (result)
            {
                // ATE0 turns off command echo. Then the optional user commands run, then the dial,
                // with up to 60 s allowed for CONNECT. Any failed step skips the rest.
                result = TransmitCommand("ate0\r\n", null, "OK");
                if (result && !String.IsNullOrEmpty(comandosAt))
                    result = TransmitCommand(comandosAt + "\r\n", null, "OK");
                if (result)
                {
                    var cmdCNX = "atdt" + telefono + "\r\n";
                    modemConnected = TransmitCommand(cmdCNX, 60000, "CONNECT");
                }
                // On failure the port is closed. modemConnected is false, so no +++ or ATH is
                // sent.
                if (!modemConnected)
                    ClosePort();
            }
            return modemConnected;
        }

        /// <summary>
        /// Cierre de línea telefónica.
        /// </summary>
        public override void ClosePort()
        {
            if (modemConnected && Port.IsOpen)
            {
                // +++ returns the modem to command mode so that ATH can hang up the line.
                TransmitCommand("+++", null, "OK");
                TransmitCommand("ath\r\n", null, "OK");
            }
            base.ClosePort();
        }

        //Para un modem, realiza transmision y recepcion de comandos AT
        private bool TransmitCommand(string command, int? timeout=null, string messageOK="OK")
        {
            // Drops pending input so the reply lines belong to this command.
            Port.DiscardInBuffer();
            // Only the first line gets the longer timeout, such as 60000 for the dial. Later lines
            // use Timeout.
            Port.ReadTimeout = timeout ?? Timeout;
            var answerLines = new List<string>();
            try
            {
                // command.Length equals the byte count because every ASCII character encodes to
                // one byte.
                TransmitFrame(System.Text.Encoding.ASCII.GetBytes(command), command.Length);
                answerLines.Add(Port.ReadLine());
                Port.ReadTimeout = Timeout;
                // The loop ends only on TimeoutException, so every command takes at least Timeout
                // after the modem's last line.
                while (true)
                {
                    answerLines.Add(Port.ReadLine());	//The line ends with \r
                }
            }
            catch (TimeoutException) { } // Expected to terminate the data receipt.

            answerLines.ForEach(r => fWriteLineSup("{0}", r));
            // Each line is upper-cased before matching, so messageOK must be uppercase, as "OK"
            // and "CONNECT" are.
            return answerLines.Any(r => r.ToUpper().Contains(messageOK));
        }

        /// <summary>
        /// Transmite, por el puerto físico de comunicaciones, una trama de datos.
        /// Trace de tramas en logmodem.txt
        /// </summary>
        /// <param name="buf">Trama de datos a ser transmitida.</param>
        /// <param name="longitud">numero de bytes del buffer que se van a transmitir</param>
        public override void TransmitFrame(byte[] buf, int longitud)
        {
            ImprimeTrama("TX", buf, longitud);

            base.TransmitFrame(buf, longitud);
        }

        /// <summary>
        /// Lee, por el puerto físico de comunicaciones, una trama de datos.
        /// Trace de tramas en logmodem.txt
        /// </summary>
        /// <param name="buf">Trama de datos a ser leida.</param>
        /// <param name="longitud">numero de bytes del buffer que se han leido</param>
        public override void ReceiveFrame(byte[] buf, out int longitud)
        {
            Port.ReadTimeout = Timeout;
            longitud = 0;
            try
            {
                longitud = 0;

                while (longitud < buf.Length)
                {
                    // Each Read waits up to Timeout. Every read is counted in num_tramas_rx, even
                    // if it does not complete a frame.
                    int actLong = Port.Read(buf, longitud, (buf.Length - longitud));

                    if (actLong > 0)
                    {
                        Byte[] RxData = new byte[actLong];
                        Array.Copy(buf, longitud, RxData, 0, actLong);
                        ImprimeTrama("RX", RxData, actLong);
                    }
                    else
                    {
                        ImprimeTrama("TOUT", null, 0);
                    }

                    // longitud is 0 again after a discard, so TimeFirstChar restarts for the next
                    // attempt.
                    if (longitud == 0)
                    {
                        TimeFirstChar = DateTime.Now;
                    }
                    longitud += actLong;
                    num_tramas_rx++;
                    num_bytes_rx += (uint)actLong;

                    StatusLeido status;
                    // There is no null check, so DelegadoTestFinFrame must be set before receiving
                    // on a modem.
                    status = fTestFinFrame(buf, longitud, 0);

                    if (status == StatusLeido.rx_mal)
                    {
                        bool recortado = false;
                        // Realignment is tried only when the whole buffer came from this one read.
                        // Example: 6 bytes with one stray leading byte; at i = 1 the last 5 bytes
                        // test as not rx_mal and are moved to the start of buf.
                        if (longitud == actLong)
                        {
                            for (int i = 1; i < longitud; i++ )
                            {
                                byte[] rxbuf = new Byte[longitud-i];
                                Array.Copy(buf, i, rxbuf, 0, longitud - i);
                                status = fTestFinFrame(rxbuf, longitud - i, 0);
                                if (status != StatusLeido.rx_mal)
                                {
                                    longitud = longitud - i;
                                    rxbuf.CopyTo(buf, 0);
                                    num_tramas_rx_recortadas++;
                                    recortado = true;
                                    break;
                                }
                            }
                        }
                        if (!recortado)
                        {
                            longitud = 0;
                            num_tramas_rx_descartadas++;
                            // After a discard, status is forced to no_completado so the loop keeps
                            // reading instead of returning an empty frame.
                            status = StatusLeido.no_completado;
                        }
                    }

                    //Verification of the end of the frame
                    if (status != StatusLeido.no_completado)
                    {
                        break;
                    }
                }
            }
            catch (TimeoutException)
            {                
            }            
            catch (System.IO.IOException)
            {
            }
        }

        private void ImprimeTrama(string idtrama, byte[] trama, int longitud)
        {
            string StrTrama = System.DateTime.Now.ToString("G") + "." + System.DateTime.Now.Millisecond.ToString("D3") + " ";
            int NumByte;

            for (NumByte = 0; NumByte < longitud; NumByte++)
            {
                StrTrama += trama[NumByte].ToString("X2");
            }
            StrTrama = StrTrama.ToLower();
            string ContenidoEscribir = idtrama + ": " + StrTrama;
            
        }
    }
}
