/*
 * Sends frames to a PLC modem as a GenericPortCYMEMEX of connection type TipoConexion.CNX_PLC. The
 * constructor hands ntimeout and msgTout to the base constructor along with CNX_PLC. OpenPort,
 * ClosePort, TransmitFrame and ReceiveFrame override the base port operations, and the byte
 * constants hold the PLC command and response codes.
 */
using System;
using System.IO.Ports;


namespace CYMEMEX.Common.CommsPortManager
{
    /*Esta clase sera la encargada de mandar tramas a modem plc 
     * */
    public class PLCModemCYMEMEX : GenericPortCYMEMEX
    {
        #region PUBLIC CONSTANTS
        // Constantes de Comandos del PLC
        public const byte PLC_CONNECT = 135;
        public const byte PLC_DISCONNECT = 137;
        public const int MAX_PLC_LENGTH = 5;
        /// <summary>
        /// C# has no octal literals, so 02, 08 and 10 are the decimal values 2, 8 and 10.
        /// </summary>
        public const byte PLC_RESPOND_ERROR = 02;
        public const byte PLC_RESPOND_CONNECTED = 08;
        public const byte PLC_RESPOND_DISCONNECTED = 10;
        #endregion PUBLIC CONSTANTS

        #region PUBLIC
        public PLCModemCYMEMEX(byte nParidad, byte serialPort, byte portSpeed, int ntimeout, int msgTout)
            :
            base(ntimeout, TipoConexion.CNX_PLC, msgTout)
        {
        }

        public override bool OpenPort()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override void ClosePort()
        {
            throw new Exception("The method or operation is not implemented.");

        }
        public override void TransmitFrame(byte[] buf, int longitud)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void ReceiveFrame(byte[] buf, out int longitud)
        {
            // ErrorCode is set before the throw, so a caller that catches the exception still
            // finds the PLC error code on the port.
            this.ErrorCode = PLC_RESPOND_ERROR;
            throw new Exception("The method or operation is not implemented.");

        }
        #endregion
    }
}
