using System;

namespace CYMEMEX.Common.CommsMgr
{
    public struct ZIVSCU_LAN_Header
    {
        public UInt16 nTipoMsj;
        public UInt16 nRxFunN2;
        public UInt16 nTxFunN2;
        /// <summary>
        /// Excludes this header, so a body-only message gives total length plus header size.
        /// </summary>
        public UInt16 nLongMsj; // Longitud del mensaje en bytes sin tener en cuenta
                                // la cabecera del protocolo LAN.
        public Int16 Resultado; // Resultado del tratamiento

    };
}
