/*
 * Declares shared status codes for operations, the direction of communications and the state of a
 * frame being received, along with callback signatures for detecting the end of a frame,
 * cancelling a connection and writing output.
 */
using System;
using System.Timers;

using System.IO.Ports;
using CYMEMEX.Common.CommsMgr;
namespace CYMEMEX.Common.CommsPortManager
{
   public enum StatusOperacion: int
    { pendiente = 0,
        /// <summary>
        /// Values count up from pendiente = 0, so tratado_ok is 1 and tratado_ok_fincomms is 9.
        /// </summary>
        tratado_ok,             
        no_valido,              
        no_disponible,          
        rechazado,              
        multimsj_ini,            
        multimsj_fin,            
        multimsj_abort,
        no_consecutivos,
        tratado_ok_fincomms
    }
      public enum CommsState: int
    { comms_off = 0,
      comms_tx,
      comms_rx
    };

      public enum StatusLeido: int
    { no_completado = 0,
      rx_bien,
      rx_mal
    };

   
    /// <summary>
    /// When callers omit headerSize, it is 0.
    /// </summary>
    public delegate StatusLeido TestFinFrame(byte[] buffer, int numBytesRX, int headerSize = 0);
    public delegate bool CancelarConexion();
    public delegate void WriteLineSupCnx(String format, params Object[] arg);
}
