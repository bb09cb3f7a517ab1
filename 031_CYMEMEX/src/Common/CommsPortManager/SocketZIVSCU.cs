using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using CYMEMEX.Common.CommsMgr;


namespace CYMEMEX.Common.CommsPortManager
{
    /// <summary>
    /// Clase que Define las operaciones de la capa de comunicaciones de bajo nivel 
    /// sobre conexiones remotas TCP/IP o TCP/IP-SSL
    /// </summary>
    public class SocketZIVSCU : GenericPortCYMEMEX
    {
        /// <summary>
        /// Every message to the gateway is prefixed with a ZIVSCU_LAN_Header. It must marshal to
        /// exactly 10 bytes, with the same field order that RemoveSCUHeader reads back.
        /// </summary>
        private string ipAddress = "";
        public int tcpPort;
        public TcpClient mySocket;
        public NetworkStream stream;

        /// <summary>
        /// Constructor de la clase TCP/IP Socket
        /// </summary>
        /// <param name="timeout">Timeout interbloque de caracteres</param>
        public SocketZIVSCU(int timeout, string ipAddress, int tcpPort, int msgTout)
            : base(timeout, TipoConexion.CNX_NET, msgTout)
        {
            this.ipAddress = ipAddress;
            this.tcpPort = tcpPort;
        }

        /// <summary>
        /// Establece la configuración de comunicaciones.
        /// </summary>
        /// <returns>Si la conexión por TCP/IP-SSL  se ha establecido correctamente</returns>
        ///
        public override bool OpenPort()
        {
            bool returnConexion = true;

            if (fWriteLineSup != null)
            {
                fWriteLineSup("conectando a IP {0} puerto {1}", ipAddress, tcpPort);
            }

            try
            {
                mySocket = new TcpClient();
                mySocket.Connect(ipAddress, tcpPort);
                stream = mySocket.GetStream();
                stream.ReadTimeout = Timeout;
             }
            catch (SocketException e)
            {
                fWriteLineSup("SocketException, {0}", e.Message);
                returnConexion = false;
            }

            return returnConexion;
        }

        /// <summary>
        /// Cierra la conexión TCP/IP.
        /// </summary>
        public override void ClosePort()
        {
            // No null checks here, so this must follow a successful OpenPort.
            stream.Close();
            mySocket.Close();
        }

        /// <summary>
        /// Transmite, por el puerto físico de comunicaciones, una trama de datos.
        /// </summary>
        /// <param name="buf">Trama de datos a ser transmitida.</param>
        /// <param name="longitud">numero de bytes del buffer que se van a transmitir.</param>
        public override void TransmitFrame(byte[] buf, int longitud)
        {
            num_tramas_tx++;
            num_bytes_tx += (uint)longitud;
            // The 10 extra bytes hold the gateway header. Example: a 5-byte fixed frame is sent as
            // 15 bytes.
            byte[] TxBuf = new byte[longitud + 10];
            TxBuf.Initialize();
            // On return, longitud includes the header size, and that full count is what gets
            // written.
            AddSCUHeader(buf, ref TxBuf, ref longitud);
            try
            {
                stream.Write(TxBuf, 0, longitud);
                buf.Initialize();
            }

            catch (IOException)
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
            longitud = 0;
            ErrorCode = 0;
            byte[] RxBuf = new byte[buf.Length];

            try
            {
                bool esPrimerCaracter = false;
                while (longitud < buf.Length)
                {
                    buf.Initialize();
                    RxBuf.Initialize();
                    // Data is read into RxBuf with the gateway header still in front, so
                    // fTestFinFrame sees the header bytes too.
                    int actLong = stream.Read(RxBuf, longitud, (RxBuf.Length - longitud));
                    
                    longitud += actLong;
                    num_tramas_rx++;
                    num_bytes_rx += (uint)actLong;

                    if (!esPrimerCaracter)
                    {
                        TimeFirstChar = DateTime.Now;
                        esPrimerCaracter = true;
                    }

                    //Verification of the end of the frame
                    if (fTestFinFrame != null && actLong != 0)
                    {
                        StatusLeido status;
                        status = fTestFinFrame(RxBuf, longitud,0);

                        if (status == StatusLeido.rx_bien)
                        {
                            break;
                        }
                        else if (status == StatusLeido.rx_mal)
                        {
                            bool recortado = false;
                            // Same realignment as SocketCYMEMEX. It is applied to RxBuf before the
                            // header is removed.
                            if (longitud == actLong)
                            {
                                for (int i = 1; i < actLong; i++)
                                {
                                    byte[] rxbuf = new Byte[RxBuf.Length];
                                    Array.Copy(RxBuf, i, rxbuf, 0, actLong - i);
                                    if (fTestFinFrame(rxbuf, actLong - i, 0) != StatusLeido.rx_mal)
                                    {
                                        longitud = actLong - i;
                                        rxbuf.CopyTo(RxBuf, 0);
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
                            }
                        }
                    }
                    else if (actLong == 0)
                    {
                        break;
                    }

                }

                // Runs once the loop ends: it strips the 10-byte header, moves the payload to buf,
                // and reduces longitud by 10.
                short res = RemoveSCUHeader(ref buf, RxBuf, ref longitud);
                //El resultado de la trama recibido por el Inode.
                if (res == -1)
                {
                    fWriteLineSup("Timeout error");
                }
            }
            catch (SocketException e)
            {
                fWriteLineSup("SocketException, {0}", e.Message);

            }
            catch (IOException)
            {
                
            }
        }

        /// <summary>
        /// Add Procome SCU Header when we send data to an Inode
        /// </summary> 
        private void AddSCUHeader(byte[] buf, ref byte[] txMsg, ref int longitud) 
        {
            ZIVSCU_LAN_Header scuHeader = new ZIVSCU_LAN_Header();
            // Outgoing messages always carry nRxFunN2 = 0 and Resultado = -1. Only the received
            // header gives these fields meaning.
            scuHeader.nRxFunN2 = 0;
            scuHeader.Resultado = -1;

            IntPtr ptrScuHeader = IntPtr.Zero;
            try
            {

                // The first byte selects the frame type. The function code is the low four bits of
                // the control byte, at offset 4 in a 68h frame and offset 1 in a 10h frame.
                switch (buf[0])
                {
                    case 0x68: //Procome Frame Type V
                        scuHeader.nTipoMsj = CommsConstants.PROCOME_FTV_68H;
                        scuHeader.nTxFunN2 = Convert.ToUInt16(buf[4] & 0xF);
                        // buf[1] is the frame's L field. Example: L = 0x0A gives nLongMsj 16.
                        scuHeader.nLongMsj = Convert.ToUInt16(buf[1] + CommsConstants.PROCOME_FTV_HEADER_SIZE);
                        break;
                    case 0x10: //Procome Frame Type F
                        scuHeader.nTipoMsj = CommsConstants.PROCOME_FTF_10H;
                        scuHeader.nTxFunN2 = Convert.ToUInt16(buf[1] & 0xF);
                        scuHeader.nLongMsj = CommsConstants.PROCOME_FTF_HEADER_SIZE;
                        break;
                    case 0xE5: //Only for E5
                        scuHeader.nTipoMsj = CommsConstants.PROCOME_FTC_E5H;
                        scuHeader.nTxFunN2 = 0;
                        scuHeader.nLongMsj = CommsConstants.PROCOME_E5_HEADER_SIZE;
                        break;
                    default:
                        fWriteLineSup("Unsupported Type Frame:" + buf[0].ToString());
                        // For an unknown start byte, neither the header nor the frame is copied
                        // into txMsg, and longitud is left unchanged.
                        return;
                }

                int scuHeaderSize = Marshal.SizeOf(scuHeader);
                ptrScuHeader = Marshal.AllocHGlobal(scuHeaderSize);
                Marshal.StructureToPtr(scuHeader, ptrScuHeader, true);
                Marshal.Copy(ptrScuHeader, txMsg, 0, scuHeaderSize);

                Array.Copy(buf, 0, txMsg, scuHeaderSize, longitud);
                longitud += scuHeaderSize;

                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // FreeHGlobal of IntPtr.Zero does nothing, so this also covers the early return
                // before any allocation.
                Marshal.FreeHGlobal(ptrScuHeader);
            }
        }

        /// <summary>
        /// Remove Procome SCU Header when we receive data from an Inode
        /// </summary>   
        private short RemoveSCUHeader(ref byte[] buf, byte[] rxMsg, ref int length )
        {
            ZIVSCU_LAN_Header scuHeader = new ZIVSCU_LAN_Header();

            int pos = 0;
            // BitConverter uses the machine byte order, which matches the StructureToPtr layout
            // used when sending.
            scuHeader.nTipoMsj = BitConverter.ToUInt16(rxMsg, pos);
            pos += sizeof(ushort);
            scuHeader.nTxFunN2 = BitConverter.ToUInt16(rxMsg, pos);
            pos += sizeof(ushort);
            scuHeader.nRxFunN2 = BitConverter.ToUInt16(rxMsg, pos);    //related to the next funnorm2 to send
            pos += sizeof(ushort);
            scuHeader.nLongMsj = BitConverter.ToUInt16(rxMsg, pos);
            pos += sizeof(ushort);
            scuHeader.Resultado = BitConverter.ToInt16(rxMsg, pos);
            pos += sizeof(short);

            // pos is 10 here, so only bytes after the header are copied into buf.
            length = Math.Max(length - pos, 0);
            Array.Copy(rxMsg, pos, buf, 0, length);
            
            return scuHeader.Resultado;
        }
    }
}
