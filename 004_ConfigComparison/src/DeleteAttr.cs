/*
 * Removes a named attribute from every element of an XML working file. The constructor makes that
 * file from the input through ConfigComparisonUtils.GeneraFicheroDeTrabajo, opens it with
 * SearchXML and hands its path back. EliminaAtributo then edits and saves it, and errors pile up
 * in errMessage until GetLastError reads and clears them.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;

namespace ConfigComparison
{
    class DeleteAttr
    {
        private SearchXML BuscaRW;
        private string fileDestino = "";
        private string errMessage = "";
        // Constructor.
        public DeleteAttr(string _fileName, string _tipo, ref string _fileDestino)
        {
            // fileDestino stays empty when the input is missing or the working file can't be
            // generated, and EliminaAtributo checks for that empty path.
            if (_fileName == null || !File.Exists(_fileName)) 
                fileDestino = "";
            else if (!ConfigComparisonUtils.GeneraFicheroDeTrabajo(_fileName, _tipo, ref fileDestino, true))
                fileDestino = "";
            if(fileDestino!="" && File.Exists(fileDestino))
            {
                try
                {
                    BuscaRW = new SearchXML(fileDestino);
                }
                catch (Exception e2)
                {
                    errMessage = "Error creando el buscador.\r\n";
                    errMessage += e2.Message + "\r\n";
                    File.Delete(fileDestino);
                }
            }
            _fileDestino = fileDestino;
        }

        public int EliminaAtributo(string _attr)
        {
            int removed = 0;
            if (fileDestino != "")
            {
                if (_attr != null && _attr != "")
                {
                    try
                    {
                        XmlNodeList xnl = BuscaRW.Busca_xnl("//*[@" + _attr + "]");
                        foreach (XmlNode xn in xnl)
                        {
                            xn.Attributes.RemoveNamedItem(_attr);
                            removed++;
                        }
                    }
                    catch (Exception e2)
                    {
                        errMessage = errMessage + "Error borrando '" + _attr + "'.\r\n";
                        errMessage = errMessage + e2.Message + "'.\r\n";
                    }
                    // Salva el documento.
                    BuscaRW.SaveDoc();
                }
                else errMessage += "El atributo para borrar está vacío.\r\n";
            }
            else errMessage += "No se ha iniciado fichero SCL.\r\n";
            return removed;
        }
        /// <summary>
        /// Returns all messages gathered since the previous call, then empties the buffer.
        /// </summary>
        public string GetLastError()
        {
            string lastErrors = errMessage;
            errMessage = "";
            return lastErrors;
        }
    }
}
