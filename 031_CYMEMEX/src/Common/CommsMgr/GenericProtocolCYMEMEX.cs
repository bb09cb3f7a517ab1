/*
 * Base for protocol classes that holds five output delegates: file trace, screen trace, warnings,
 * progress bar and comms status. Each write-only property wraps the given delegate in a new
 * instance of its type and stores it in the matching public field. Most setters then announce the
 * connection through the file-trace delegate when it is present, so DelegadoTrazasFichero should
 * be set first for those messages to appear. Subclasses must supply CerrarSesion to end their
 * session.
 */
namespace CYMEMEX.Common.CommsMgr
{
    /// <summary>
    /// Gestiona los delegados comunes a todos los protocolos
    /// </summary>
    public abstract class GenericProtocolCYMEMEX
    {
        /// <summary>
        /// These fields stay null until their property is set. Code here checks fWriteLineSup for
        /// null before it writes to it.
        /// </summary>
        public WriteLineSup fWriteLineSup;
        public WriteScreenSup fWriteScreenSup;
        public ShowCommStatus fShowCommStatus;
        public PonBarraProgresion fPonBarraProgresion;
        public Avisos fWriteAvisos;

        public GenericProtocolCYMEMEX() { }

        /// <summary>
        /// Método para inicializar el delegado de salida de trazas de comunicaciones. Solo debe ser ejecutado
        /// durante la inicialización del objeto.
        /// </summary>
        /// <param name="value">Delegado que procesará las trazas de comunicaciones.</param>
        public virtual WriteScreenSup DelegadoTrazasPantalla
        {
            set
            {
                // The greeting goes through the screen delegate that was just stored, not through
                // the file-trace delegate.
                fWriteScreenSup = new WriteScreenSup(value);
                if (fWriteScreenSup != null)
                    fWriteScreenSup("{0}", "Delegado trazas GenericProtocol conectado");
            }
        }

        public virtual WriteLineSup DelegadoTrazasFichero
        {
            set
            {
                fWriteLineSup = new WriteLineSup(value);
                if (fWriteLineSup != null)
                    fWriteLineSup("{0}", "Delegado trazas GenericProtocol conectado");
            }
        }

        public virtual Avisos DelegadoAvisos
        {
            set
            {
                // The confirmation goes through the file-trace delegate, so nothing is written if
                // DelegadoTrazasFichero has not been set yet.
                fWriteAvisos = new Avisos(value);
                if (fWriteLineSup != null)
                    fWriteLineSup("{0}", "Delegado avisos conectado");
            }
        }

        public virtual PonBarraProgresion DelegadoBarraProgresion
        {
            set
            {
                fPonBarraProgresion = new PonBarraProgresion(value);
                // Logs only when both the new progress delegate and the file-trace delegate are
                // present.
                if (fPonBarraProgresion != null && fWriteLineSup != null)
                    fWriteLineSup("{0}", "Delegado Barra Progresion conectado");            
            }
         }

        public virtual ShowCommStatus DelegadoShowCommStatus
        {
            set
            {
                fShowCommStatus = new ShowCommStatus(value);
                if (fShowCommStatus != null && fWriteLineSup != null)
                    fWriteLineSup("{0}", "Delegado comunicaciones conectado");
            }
        }

        /// <summary>
        /// Each protocol decides how to close its session and reports whether it succeeded.
        /// </summary>
        public abstract bool CerrarSesion();
    } //GenericProtocolCYMEMEX
}
