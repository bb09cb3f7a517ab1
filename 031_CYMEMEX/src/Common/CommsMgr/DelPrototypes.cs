/*
 * Declares delegate signatures for callbacks: a session-maintenance failure passing the protocol
 * object, comms status with an attempt number, format-string text output and a progress display.
 */
using System;

namespace CYMEMEX.Common.CommsMgr
{
    public delegate void FalloMantenimientoSesion( GenericProtocolCYMEMEX objcontador );
    public delegate void ShowCommStatus(int status, int intento);

    public delegate void WriteScreenSup(String format, params Object[] arg);
    public delegate void Avisos(String format, params Object[] arg);
    public delegate void WriteLineSup(String format, params Object[] arg);
    public delegate string PonBarraProgresion(string s_cartel, int porcentage);
}
