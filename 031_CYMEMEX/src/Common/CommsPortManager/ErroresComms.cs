namespace CYMEMEX.Common.CommsPortManager
{
    /// <summary>
    /// Códigos de error que la capa de puertos deja en GenericPortCYMEMEX.ErrorCode.
    /// SerialPortCYMEMEX pone 1 cuando vence el tiempo de lectura.
    /// </summary>
    public enum ErroresComms : ushort
    {
        TIMEOUT = 1
    }
}
