using System;
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The page actions a tab header offers for one kind of page (new, close, delete, order,
    /// information). An action left null is not offered. The editor they act on is kept so the
    /// header can name the HMI of the active block when it adds a page.
    /// </summary>
    public class CallBackFunctions
    {
        public EditorConsola Editor { get; private set; }
        public Func<HMI, PrgDef.TipoDePagina, DrawingPage> AddNewPageFunc;
        public Func<bool> ClosePageFunc;
        public Func<bool> DelPageFunc;
        public Func<bool> OrderPagesFunc;
        public Func<bool> PageInfoFunc;

        public CallBackFunctions(EditorConsola editor)
        {
            Editor = editor;
        }
    }
}
