using System.Collections.Generic;
using System.Windows;
using System.IO.Packaging;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// An undoable editor operation; UnExecute reverses what Execute did on the same elements.
    /// </summary>
    internal interface ICommand
    {
        /// <summary>
        /// Metodo que ejecuta el comando.
        /// </summary>
        int Execute();
        /// <summary>
        /// Metodo que deshace el comando.
        /// </summary>
        int UnExecute();
        /// <summary>
        /// Marca los elementos para saber en que nivel se han marcado. Si tengo varios niveles de comandos means para saber desde donde deshacer en llamadas anidadas
        /// </summary>
        void SetLevelInMultilevel(int level);

        string GetNameOp();

        List<ElemDibujo> Elemts { set; get; }
    }
}
