/*
 * Carries frames over a TCP connection, optionally wrapped in TLS 1.2. OpenPort connects, sets the
 * per-read timeout and, for TLS, authenticates the server before any traffic. TransmitFrame and
 * ReceiveFrame write to or read from sslStream when it exists and from the raw stream otherwise,
 * updating the inherited counters. ReceiveFrame keeps reading into the caller's buffer until the
 * fTestFinFrame checker accepts a frame or the peer closes. A first chunk that the checker rejects
 * is realigned by dropping leading bytes. OpenPort must succeed before frames are sent or
 * received.
 */
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using Cymemex.Common.ResourceLibrary;


namespace CYMEMEX.Common.CommsPortManager
{
    /// <summary>
    /// Clase que Define las operaciones de la capa de comunicaciones de bajo nivel 
    /// sobre conexiones remotas TCP/IP o TCP/IP-SSL
    /// </summary>
    public class SocketCYMEMEX : GenericPortCYMEMEX
    {
        private string ipAddress = "";
        private bool isTLS = false;
        public int tcpPort;
        /// <summary>
        /// OpenPort sets the client and stream, and every later read and write uses them. sslStream
        /// stays null unless TLS is on, and the transfer methods choose their stream by testing it.
        /// </summary>
        public TcpClient mySocket;
        public NetworkStream stream;
        private SslStream sslStream = null;

        /// <summary>
        /// Constructor de la clase TCP/IP Socket
        /// </summary>
        /// <param name="timeout">Timeout interbloque de caracteres</param>
        public SocketCYMEMEX(int timeout, string ipAddress, bool isTLS, int tcpPort, int msgTout)
            : base(timeout, GenericPortCYMEMEX.TipoConexion.CNX_NET, msgTout)
        {
            this.ipAddress = ipAddress;
            this.tcpPort = tcpPort;
            this.isTLS = isTLS;
        }

        /// <summary>
        /// Establece la configuración de comunicaciones TCP/IP-SSL.
        /// </summary>
        /// <returns>Si la conexión por TCP/IP-SSL  se ha establecido correctamente</returns>
        ///
        public override bool OpenPort()
        {
            // Starts true and is cleared only by the socket and IO catches. A TLS authentication
            // failure returns false directly instead.
            bool returnConexion = true;

            // Tracing is optional here: nothing is written when no delegate was set through
            // DelegadoTrazas.
            if (fWriteLineSup != null)
            {
                fWriteLineSup("conectando a IP {0} puerto {1}", ipAddress, tcpPort);
            }

            try
            {
                mySocket = new TcpClient();
                mySocket.Connect(ipAddress, tcpPort);
                stream = mySocket.GetStream();
                // Timeout, in milliseconds, bounds each blocking Read. A read that runs past it
                // raises IOException, which ReceiveFrame catches.
                stream.ReadTimeout = Timeout;

                //establece la conexion SSL con el socket abierto previamente
                if (isTLS)
                {
                    // With leaveInnerStreamOpen false, closing sslStream also closes the raw
                    // stream. ValidateServerCertificate judges the server certificate.
                    sslStream = new SslStream(stream, false, new RemoteCertificateValidationCallback(ValidateServerCertificate));
                    try
                    {
                        // The IP address is passed as the target host name. No client certificates
                        // are sent, only TLS 1.2 is offered and revocation is not checked.
                        sslStream.AuthenticateAsClient(ipAddress, null, SslProtocols.Tls12, false);
                    }

                    catch (AuthenticationException e)
                    {

                        // Authentication failure details go to the application log and the
                        // console, not to fWriteLineSup.
                        CYMEMEX_Log.PushLog(string.Format("Exception: {0}", e.Message));
                        if (e.InnerException != null)
                        {
                            Console.WriteLine("Inner exception: {0}", e.InnerException.Message);
                        }
                        CYMEMEX_Log.PushLog("Authentication failed - closing the connection.");
                        return false;
                    }
                }
            }
            catch (SocketException e)
            {
                // Reached when the connect fails, for example a refused connection or an
                // unreachable host.
                fWriteLineSup("OpenPort, SocketException, {0}", e.Message);
                returnConexion = false;
            }
            catch (IOException e)
            {
                fWriteLineSup("OpenPort, IOException, {0}", e.Message);
                returnConexion = false;
            }

            return returnConexion;
        }

        /// <summary>
        /// Valida el certificado de seguridad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="certificate"></param>
        /// <param name="chain"></param>
        /// <param name="sslPolicyErrors"></param>
        /// <returns></returns>
        public static bool ValidateServerCertificate(
              object sender,
              System.Security.Cryptography.X509Certificates.X509Certificate certificate,
              System.Security.Cryptography.X509Certificates.X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            // Accepts the certificate only when the platform reports no policy errors. A name
            // mismatch or an untrusted chain returns false, and AuthenticateAsClient then throws
            // AuthenticationException.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Cierra la conexión TCP/IP o TCP/IP-SSL.
        /// </summary>
        public override void ClosePort()
        {
            // The null checks let ClosePort run even when OpenPort never created the client or the
            // stream.
            if (stream != null)
            {
                stream.Close();
            }

            if (mySocket != null)
            {
                mySocket.Close();
            }
        }

        /// <summary>
        /// Transmite, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos a ser transmitida.</param>
        /// <param name="longitud">numero de bytes del buffer que se van a transmitir.</param>
        public override void TransmitFrame(byte[] buf, int longitud)
        {
            // The counters are updated before the write, so a write that throws is still counted.
            num_tramas_tx++;
            num_bytes_tx += (uint)longitud;

            try
            {
                // With TLS the bytes must go through sslStream so that they are encrypted. Writing
                // to the raw stream would bypass the session.
                if (sslStream != null)
                {
                    sslStream.Write(buf, 0, longitud);
                }
                else
                {
                    stream.Write(buf, 0, longitud);
                }
            }

            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Lee, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos leida desde el puerto.</param>
        /// <param name="longitud">numero de bytes del buffer que se han leido</param>
        public override void ReceiveFrame(byte[] buf, out int longitud)
        {
            // longitud counts the bytes gathered in buf across reads. ErrorCode is cleared on
            // every call.
            longitud = 0;
            ErrorCode = 0;

            try
            {
                bool esPrimerCaracter = false;
                // Reads until buf is full, the checker returns rx_bien, a read returns 0 bytes, or
                // a read throws.
                while (longitud < buf.Length)
                {
                    int actLong;
                    if (sslStream != null)
                    {
                        // Both branches read in the same way. The flag is only cleared by the
                        // first TLS read after an IOException.
                        if (generada_IOException)
                        {
                            actLong = sslStream.Read(buf, longitud, (buf.Length - longitud));
                            generada_IOException = false;
                        }
                        else
                        {
                            actLong = sslStream.Read(buf, longitud, (buf.Length - longitud));
                        }
                    }
                    else
                    {
                        actLong = stream.Read(buf, longitud, (buf.Length - longitud));
                    }
                        
                    // Each Read counts as one received frame in num_tramas_rx, whatever its size.
                    longitud += actLong;
                    num_tramas_rx++;
                    num_bytes_rx += (uint)actLong;
                    if (!esPrimerCaracter)
                    {
                        // Stamped after the first Read returns, even if that read returned 0
                        // bytes.
                        TimeFirstChar = DateTime.Now;
                        esPrimerCaracter = true;
                    }

                    //Verification of the end of the frame
                    if (fTestFinFrame != null && actLong != 0)
                    {
                        StatusLeido status;
                        // The checker sees every byte gathered so far. rx_bien ends the read,
                        // rx_mal triggers realignment, and any other status keeps reading.
                        status = fTestFinFrame(buf, longitud,0);

                        if (status == StatusLeido.rx_bien)
                        {
                            break;
                        }
                        else if (status == StatusLeido.rx_mal)
                        {
                            bool recortado = false;
                            // Realignment happens only when the rejected bytes all came from the
                            // first read, so buf holds just that chunk.
                            if (longitud == actLong)
                            {
                                // Drops 1, 2, … leading bytes until the checker stops returning
                                // rx_mal. For example, with 8 bytes read and a valid start at
                                // offset 3, i = 3 keeps 5 bytes and moves them to the front of
                                // buf.
                                for (int i = 1; i < actLong; i++)
                                {
                                    // rxbuf is as long as buf, so CopyTo overwrites all of buf and
                                    // zero-fills it past the bytes that are kept.
                                    byte[] rxbuf = new Byte[buf.Length];
                                    Array.Copy(buf, i, rxbuf, 0, actLong - i);
                                    if (fTestFinFrame(rxbuf, actLong - i, 0) != StatusLeido.rx_mal)
                                    {
                                        longitud = actLong - i;
                                        rxbuf.CopyTo(buf, 0);
                                        num_tramas_rx_recortadas++;
                                        recortado = true;
                                        break;
                                    }
                                }
                            }
                            // When no offset works, the bytes are dropped, longitud restarts at 0
                            // and the next read fills buf from its start.
                            if (!recortado)
                            {
                                longitud = 0;
                                num_tramas_rx_descartadas++;
                            }
                        }
                    }
                    else if (actLong == 0)
                    {
                        // A zero-byte read means the peer has closed the connection, so the loop
                        // ends with whatever was gathered.
                        break;
                    }

                }
            }
            catch (SocketException e)
            {
                // The exception ends the read, and the caller gets longitud as it stood when the
                // exception was thrown.
                fWriteLineSup("2-SocketException, {0}", e.Message);
                
            }
            catch (IOException)
            {
                // An IOException, including a read timeout, leaves longitud at the bytes gathered
                // so far and sets the flag.
                generada_IOException = true;
            }
        }
        /// <summary>
        /// Set by a failed read and cleared by the next TLS read. It does not change how that read
        /// is made.
        /// </summary>
        private bool generada_IOException;
    }
}
