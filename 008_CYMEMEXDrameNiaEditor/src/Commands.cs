/*
 * Provides page-removal helpers, lookup lists of codes and display text, and a set of undoable
 * edit commands for the drawing editor. Each command class captures the state before and after one
 * edit when it is constructed. Execute applies the after state and UnExecute restores the before
 * state, so calls must alternate, starting with Execute, for the element to match either snapshot.
 * Some commands return their stored level from both methods, and SetLevelInMultilevel can
 * overwrite that level; the others always return 1. PageOps sends a page removal either to the
 * editor, when the page has an open tab, or straight to the data source, and logs data-source
 * failures as developer warnings instead of throwing.
 */
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Cymemex.Common;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;

namespace CYMEMEX.DrameNia.Editor
{
     static public class PageOps
    {
        /// <summary>
        /// Returns true only when the page type matches exactly and the subtype matches without
        /// regard to case. The type is checked first, so a type mismatch returns false before any
        /// strings are compared.
        /// </summary>
        static public bool IsTypeSubType(DrawingPage dp, PrgDef.TipoDePagina pgType, string pgSubType)
        {
            if (dp.pageType != pgType) return false;
            return IsSubType(dp, pgSubType);
        }
        static public bool IsSubType(DrawingPage dp, string pgSubType)
        {
            // The comparison ignores case, so "Main" and "MAIN" match. String.Compare treats two
            // nulls as equal, so a page with a null subtype matches a null argument.
            if (string.Compare(dp.pageSubType, pgSubType, true) == 0) return true;
            else return false;
        }

        /// <summary>
        /// If blockPage has an open tab with this id, the editor deletes the tab's drawing page.
        /// Otherwise the SVG with that id is looked up in hmi and removed from the data source,
        /// with removeInternalElements passed through. Only the data-source branch is wrapped in
        /// try, so an exception from DeleteAnyPage reaches the caller.
        /// </summary>
        static public void RemovePage(EditorConsola ed, PagesContainer blockPage, HMI hmi, string id, bool removeInternalElements)
        {
            TabPage tp = blockPage.GetTabPageByID(id);
            if (tp != null) ed.DeleteAnyPage(tp.drawingPage);
            else
            {
                // Any exception from the lookup or the removal is logged as a medium developer
                // warning and then swallowed, so the caller gets no sign that the removal failed.
                try
                {
                    SVG s = hmi.GetSVGByID(id);
                    DataSource.RemoveSVG(blockPage.IED_ID, s, removeInternalElements);
                }
                catch (Exception ex)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(
                                CentralConsoleAndErrorManager.ErrorType.Warning,
                                CentralConsoleAndErrorManager.ErrorDetails.Medium, "RemovePage exception <" + ex.Message + ">", null);
                }
            }
        }
        /// <summary>
        /// Unlike RemovePage, this runs both steps. An open tab is closed with the Close option
        /// rather than deleted, and then the SVG is removed from the data source whether or not a
        /// tab existed. It passes false where RemovePage passes removeInternalElements.
        /// </summary>
        static public void RemoveSVGPage(EditorConsola ed, PagesContainer blockPage, HMI hmi, string id)
        {
            TabPage tp = blockPage.GetTabPageByID(id);
            if (tp != null) ed.CloseAnyPage(tp.drawingPage, PrgDef.CloseOpts.Close, false, false);
            // The tab is already closed when this block runs, so a failure here leaves the tab
            // closed while the SVG stays in the data source; the failure is only logged.
            try
            {
                SVG s = hmi.GetSVGByID(id);
                DataSource.RemoveSVG(blockPage.IED_ID, s, false);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(
                            CentralConsoleAndErrorManager.ErrorType.Warning,
                            CentralConsoleAndErrorManager.ErrorDetails.Medium, "RemoveSVGPage exception <" + ex.Message + ">", null);
            }
        }


    }
    
    /// <summary>
    /// Fills a private list with ten fixed signal labels when an instance is constructed.
    /// </summary>
    public class ListSig
    {
        private List<string> sigID;
        public ListSig()
        {
            sigID = new List<string>();
            sigID.Add("señal 01");
            sigID.Add("señal 02");
            sigID.Add("señal 03");
            sigID.Add("señal 04");
            sigID.Add("señal 05");
            sigID.Add("señal 06");
            sigID.Add("señal 07");
            sigID.Add("señal 08");
            sigID.Add("señal 09");
            sigID.Add("señal 10");
        }
    }
    /// <summary>
    /// Pairs an internal code with the text shown for it. Both values are set once in the
    /// constructor and stay private.
    /// </summary>
    public class Operations
    {
        private string operCode;
        private string operDisplay;
        public Operations(string entOperCode, string entOperDisplay)
        {
            operCode = entOperCode;
            operDisplay = entOperDisplay;
        }
    }
    /// <summary>
    /// Builds six comparison operators, each a short code with its display symbol; for example,
    /// code "geq" is shown as "&gt;=" and "neq" as "&lt;&gt;".
    /// </summary>
    public class ListOper
    {
        private List<Operations> opersID;
        public ListOper()
        {
            opersID = new List<Operations>();
            opersID.Add(new Operations("eq", "="));
            opersID.Add(new Operations("gt", ">"));
            opersID.Add(new Operations("lt", "<"));
            opersID.Add(new Operations("geq", ">="));
            opersID.Add(new Operations("leq", "<="));
            opersID.Add(new Operations("neq", "<>"));
        }
    }
    /// <summary>
    /// Has the same code and display pair shape as Operations, with both fields set only by the
    /// constructor.
    /// </summary>
    public class AttModificables
    {
        private string operCode;
        private string operDisplay;
        public AttModificables(string entOperCode, string entOperDisplay)
        {
            operCode = entOperCode;
            operDisplay = entOperDisplay;
        }
    }
    /// <summary>
    /// Reuses Operations to pair five attribute keys with the attribute names in the second slot;
    /// for example, "borde" pairs with "stroke" and "bordersize" with "stroke-width".
    /// </summary>
    public class ListAttributes
    {
        private List<Operations> opersID;
        public ListAttributes()
        {
            opersID = new List<Operations>();
            opersID.Add(new Operations("relleno", "fill"));
            opersID.Add(new Operations("borde", "stroke"));
            opersID.Add(new Operations("bordersize", "stroke-width"));
            opersID.Add(new Operations("visibility", "visibility"));
            opersID.Add(new Operations("angulo", "ang"));
        }
    }
    #region CURSOR CONECTOR
    /// <summary>
    /// Moves the page's current-connector mark from one connector element to another, and moves it
    /// back on undo. Either end may be null. A null start means a connector becomes current where
    /// none was, and a null end means the current connector is cleared. Each element's elem is cast
    /// with as Rectangle, so a non-rectangle element passes null to the border helper.
    /// </summary>
    class CursorConectorCommand : ICommand
    {
        EditorConsola _editor;
        ElemDibujo _ed_inic;
        ElemDibujo _ed_fin;
        DrawingSurface _Container;
        /// <summary>
        /// Starts at 1. Execute and UnExecute return this value, and SetLevelInMultilevel can
        /// change it.
        /// </summary>
        int _NumLevel;
        List<ElemDibujo> _elemts;

        public CursorConectorCommand(EditorConsola editor, ElemDibujo ed_inic, ElemDibujo ed_fin, DrawingSurface container)
        {
            _editor = editor;
            _ed_inic = ed_inic;
            _ed_fin = ed_fin;
            _Container = container;
            _NumLevel = 1;
            _elemts = new List<ElemDibujo>();
            // The list can contain null entries because either end may be null.
            _elemts.Add(ed_inic);
            _elemts.Add(ed_fin);
        }

        /// <summary>
        /// Reverses Execute case by case. With no start, the end loses its highlight and the page
        /// is left with no current connector. With no end, the start is highlighted again and
        /// becomes current. With both ends, the highlight moves from the end back to the start.
        /// Selections are cleared only in the no-end branch.
        /// </summary>
        public int UnExecute()
        {
            Rectangle rect = null;
            // At least one end must be non-null: if both are null, this branch dereferences
            // _ed_fin.
            if (_ed_inic == null) { rect = _ed_fin.elem as Rectangle; 
                CommsMngr.SetRectagleBorderForConnector(rect, false);
                _Container.drPage.cur_conector = null; 
                // The properties panel and the IED list are refreshed after cur_conector is
                // assigned, so they read the new current connector.
                _Container.drPage.RefrescaProperties(); 
                _Container.drPage.UpdateIEDList();
                return _NumLevel; }
            else if (_ed_fin == null) { rect = _ed_inic.elem as Rectangle;
                CommsMngr.SetRectagleBorderForConnector(rect, true);
                _editor.RemoveAllSelections(_Container.drPage, false);
                _Container.drPage.cur_conector = _ed_inic; 
                _Container.drPage.RefrescaProperties(); 
                _Container.drPage.UpdateIEDList();
                return _NumLevel; }
            else{ rect = _ed_fin.elem as Rectangle;
                CommsMngr.SetRectagleBorderForConnector(rect, false);
                rect = _ed_inic.elem as Rectangle;
                CommsMngr.SetRectagleBorderForConnector(rect, true);
                _Container.drPage.cur_conector = _ed_inic; 
                _Container.drPage.RefrescaProperties(); 
                _Container.drPage.UpdateIEDList();
                return _NumLevel; }
        }

        /// <summary>
        /// Highlights the new connector, makes it the page's current connector and clears the other
        /// selections, so the properties panel shows the connector alone. When the end is null, it
        /// only removes the start's highlight and sets no current connector.
        /// </summary>
        public int Execute()
        {
            Rectangle rect = null;
            if (_ed_inic == null) { rect = _ed_fin.elem as Rectangle; 
                CommsMngr.SetRectagleBorderForConnector(rect, true);
                _editor.RemoveAllSelections(_Container.drPage,false);
                _Container.drPage.cur_conector = _ed_fin; 
                _Container.drPage.RefrescaProperties();
                _Container.drPage.UpdateIEDList();
                return _NumLevel; }
            else if (_ed_fin == null) { rect = _ed_inic.elem as Rectangle;
                CommsMngr.SetRectagleBorderForConnector(rect, false);
                _Container.drPage.cur_conector = null;
                _Container.drPage.RefrescaProperties();
                _Container.drPage.UpdateIEDList();
                return _NumLevel; }
            else { rect = _ed_inic.elem as Rectangle;
                // The old connector loses its highlight before the new one gains it, so if both
                // ends are the same element it ends up highlighted.
                CommsMngr.SetRectagleBorderForConnector(rect, false); 
                   rect = _ed_fin.elem as Rectangle; 
                CommsMngr.SetRectagleBorderForConnector(rect, true);
                _editor.RemoveAllSelections(_Container.drPage, false);
                _Container.drPage.cur_conector = _ed_fin; 
                _Container.drPage.RefrescaProperties(); 
                _Container.drPage.UpdateIEDList();
                return _NumLevel; }

        }

        public string GetNameOp()
        {
            // Produces, for example, "CursorConectorCommand, CursorConector", from the runtime
            // type name plus a fixed label.
            return GetType().Name + ", CursorConector";

        }

        /// <summary>
        /// Overwrites the value that Execute and UnExecute return for this command.
        /// </summary>
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region MOVE DIBUJO
    /// <summary>
    /// Stores the start and end points of a drag and moves the element by their difference, not to
    /// an absolute position. Undo therefore depends on the element still being where Execute left
    /// it. For example, start (10,20) and stop (40,15) give an offset of (30,-5) on Execute and
    /// (-30,5) on UnExecute.
    /// </summary>
    class MoveDibujoCommand : ICommand
    {
        Point _InitialPoint;
        Point _FinalPoint;
        ElemDibujo _ed;
        DrawingSurface _Container;
        int _NumLevel;
        /// <summary>
        /// Passed unchanged to MoveElementOffsetAtCanvas on both Execute and UnExecute, so undo
        /// moves exactly the same parts that the move did.
        /// </summary>
        bool _movelabel;
        List<ElemDibujo> _elemts;

        public MoveDibujoCommand(Point startPoint, Point stopPoint, ElemDibujo ed, int numElem, DrawingSurface container, bool movelabel)
        {
            _InitialPoint = startPoint;
            _FinalPoint = stopPoint;
            _ed = ed;
            _Container = container;
            // The caller's numElem becomes the level that Execute and UnExecute return.
            _NumLevel = numElem;
            _movelabel = movelabel;
            _elemts = new List<ElemDibujo>();
            _elemts.Add(ed);
        }

        public int Execute()
        {
            GestionDibujos.MoveElementOffsetAtCanvas(_ed, _FinalPoint.X - _InitialPoint.X, _FinalPoint.Y - _InitialPoint.Y, true, _movelabel);
            return _NumLevel;
        }

        public int UnExecute()
        {
            GestionDibujos.MoveElementOffsetAtCanvas(_ed, _InitialPoint.X - _FinalPoint.X, _InitialPoint.Y - _FinalPoint.Y, true, _movelabel);
            return _NumLevel;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", MoveDibujo";
        }

        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region MOVE LABEL
    /// <summary>
    /// Unlike MoveDibujoCommand, this sets the absolute Canvas.Left and Canvas.Top of elemLabel.
    /// Running Execute twice therefore leaves the label in the same place, and undo does not depend
    /// on the label's current position.
    /// </summary>
    class MoveLabelCommand : ICommand
    {
        Point _InitialPoint;
        Point _FinalPoint;
        ElemDibujo _ed;
        DrawingSurface _Container;
        int _NumLevel;
        List<ElemDibujo> _elemts;

        public MoveLabelCommand(Point startPoint, Point stopPoint, ElemDibujo ed, int numElem, DrawingSurface container)
        {
            _InitialPoint = startPoint;
            _FinalPoint = stopPoint;
            _ed = ed;
            _Container = container;
            _NumLevel = numElem;
            _elemts = new List<ElemDibujo>();
            _elemts.Add(ed);
        }

        public int Execute()
        {
            Canvas.SetLeft(_ed.elemLabel, _FinalPoint.X);
            Canvas.SetTop(_ed.elemLabel, _FinalPoint.Y);
            return _NumLevel;
        }

        public int UnExecute()
        {
            Canvas.SetLeft(_ed.elemLabel, _InitialPoint.X);
            Canvas.SetTop(_ed.elemLabel, _InitialPoint.Y);
            return _NumLevel;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", MoveLabel";
        }

        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region MOVE CONECTOR
    /// <summary>
    /// Reattaches one or more connectors to a different side and slot on a canvas. Each
    /// ConectorInicFin entry carries a connector and its start and end values for n_s_e_w and
    /// ind_n_s_e_w. Execute applies the end values, UnExecute applies the start values, and both
    /// then place each connector with ColocaConector and resize the canvas to fit all its
    /// connectors.
    /// </summary>
    class MoveConectorCommand : ICommand
    {
        int _NumLevel;
        DrawingSurface _Container;
        List<ConectorInicFin> _lista_c_i_f;
        Canvas _canvas_ied;
        EditorConsola _editor;
        List<ElemDibujo> _elemts;

        public MoveConectorCommand(List<ConectorInicFin> lista_c_i_f, DrawingSurface Container, EditorConsola editor)
        {
            _editor = editor;
            // Only the list is copied, so later adds or removes in the caller's list do not affect
            // undo. The entries themselves are shared with the caller.
            _lista_c_i_f = new List<ConectorInicFin>(lista_c_i_f);
            _Container = Container;
            // The canvas comes from the first entry's element, so every entry is placed on that
            // same canvas. An empty list throws here, and the as cast gives null if that element
            // is not a Canvas.
            _canvas_ied = _lista_c_i_f[0]._ed.elem as Canvas;
        }

        public int UnExecute()
        {
            // Each connector's node gets its start side and index back before ColocaConector
            // places it on the canvas.
            for(int i = 0; i < _lista_c_i_f.Count; i++)
            {
                _lista_c_i_f[i]._ed.comsConn.con_node.n_s_e_w = _lista_c_i_f[i]._n_s_e_w_inic;
                _lista_c_i_f[i]._ed.comsConn.con_node.ind_n_s_e_w = _lista_c_i_f[i]._ind_n_s_e_w_inic;
                EditorConsola.ColocaConector(_lista_c_i_f[i]._ed, _canvas_ied, true);
            }
            // Collects the connector elements (filter EsConector) only after every entry is
            // placed, so SetNewSize sizes the canvas from their final positions.
            List<ElemDibujo> elemDrawArray = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(_canvas_ied, elemDrawArray, true, new GestionDibujos.condicion_fe(GestionDibujos.EsConector));
            ConnectionMngr.SetNewSize(_canvas_ied, elemDrawArray);
            // Returns 1 rather than _NumLevel, so SetLevelInMultilevel does not change what this
            // method returns.
            return 1;
        }

        public int Execute()
        {
            for (int i = 0; i < _lista_c_i_f.Count; i++)
            {
                _lista_c_i_f[i]._ed.comsConn.con_node.n_s_e_w = _lista_c_i_f[i]._n_s_e_w_fin;
                _lista_c_i_f[i]._ed.comsConn.con_node.ind_n_s_e_w = _lista_c_i_f[i]._ind_n_s_e_w_fin;
                EditorConsola.ColocaConector(_lista_c_i_f[i]._ed, _canvas_ied, true);
            }
            List<ElemDibujo> elemDrawArray = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(_canvas_ied, elemDrawArray, true, new GestionDibujos.condicion_fe(GestionDibujos.EsConector));
            ConnectionMngr.SetNewSize(_canvas_ied, elemDrawArray);
            return 1;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", Move Conector";
        }

        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region MOVE GLIFO PATH
    /// <summary>
    /// Undoes a path edit by swapping snapshots. The before and after shapes are cloned into
    /// separate Path objects at construction, and Execute or UnExecute copies one back into the
    /// live path and sets its canvas position. The live element comes from finPath.Tag, which must
    /// be an ElemDibujo whose elem is a Path.
    /// </summary>
    class MoveGlifoPathCommand : ICommand
    {
        Point _initPoint;
        Path _initPath;
        Point _finPoint;
        Path _finPath;
        int _NumLevel;
        DrawingSurface _Container;
        List<ElemDibujo> _elemts;
        ElemDibujo ed = null;

        public MoveGlifoPathCommand(Point initPoint, Path initPath, Point finPoint, Path finPath, DrawingSurface container)
        {
            _initPoint = initPoint;
            _initPath = new Path();
            CYMEMEX_Misc.ClonePath(initPath, _initPath, false) ;
            // The snapshot's Tag is set to null after cloning, so the snapshot holds no link to
            // the element whatever the clone copied.
            _initPath.Tag = null;
            // Only finPath's Tag is read to find the target, so initPath's Tag has no effect on
            // which element is restored.
            ed = finPath.Tag as ElemDibujo;

            _finPoint = finPoint;
            _finPath = new Path();
            CYMEMEX_Misc.ClonePath(finPath, _finPath, false);
            _finPath.Tag = null;

            _NumLevel = 1;
            _Container = container;
        }

        public int UnExecute()
        {
            // Copies into the existing ed.elem instead of replacing it, so the same Path object
            // stays on the canvas and other references to it remain valid.
            CYMEMEX_Misc.ClonePath(_initPath, (ed.elem as Path), false);
            Canvas.SetLeft(ed.elem as Path, _initPoint.X);
            Canvas.SetTop(ed.elem as Path, _initPoint.Y);
            return 1; ;
        }

        public int Execute()
        {

            CYMEMEX_Misc.ClonePath( _finPath, (ed.elem as Path), false);
            Canvas.SetLeft(ed.elem as Path, _finPoint.X);
            Canvas.SetTop(ed.elem as Path, _finPoint.Y);
            return 1;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", Move Glifo Path/pencil";
        }
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region MOVE GLIFO LINEA
    /// <summary>
    /// Uses the same snapshot pattern as MoveGlifoPathCommand, but for a Line. Cloned before and
    /// after lines are copied back into the live line found through finLine.Tag, and the line's
    /// Canvas.Left and Canvas.Top are set to the stored point.
    /// </summary>
    class MoveGlifoLineaCommand : ICommand
    {
        Point _initPoint;
        Line _initLine;
        Point _finPoint;
        Line _finLine;
        int _NumLevel;
        DrawingSurface _Container;
        List<ElemDibujo> _elemts;
        ElemDibujo ed = null;

        public MoveGlifoLineaCommand(Point initPoint, Line initLine, Point finPoint, Line finLine, DrawingSurface container)
        {
            _initPoint = initPoint;
            _initLine = new Line();
            CYMEMEX_Misc.CloneLine( initLine, _initLine, false);
            _initLine.Tag = null;
            ed = finLine.Tag as ElemDibujo;

            _finPoint = finPoint;
            _finLine = new Line();
            CYMEMEX_Misc.CloneLine(finLine, _finLine, false);
            _finLine.Tag = null;

            _NumLevel = 1;
            _Container = container;
        }
        public int UnExecute()
        {
            // Restores the line's properties from the snapshot and then its position, so both the
            // line's own coordinates and its placement on the canvas match the state before the
            // edit.
            CYMEMEX_Misc.CloneLine(_initLine, (ed.elem as Line), false);
            Canvas.SetLeft( ed.elem as Line, _initPoint.X );
            Canvas.SetTop( ed.elem as Line, _initPoint.Y );
            return 1;
        }
        public int Execute()
        {

            CYMEMEX_Misc.CloneLine( _finLine, (ed.elem as Line), false);
            Canvas.SetLeft( ed.elem as Line, _finPoint.X );
            Canvas.SetTop( ed.elem as Line, _finPoint.Y );      
            return 1;
        }
        public string GetNameOp()
        {
            return GetType().Name + ", Move Glifo line";
        }
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region EDIT TEXT
    /// <summary>
    /// Switches a text block between the two strings captured at construction; Execute writes the
    /// final string and UnExecute the initial one.
    /// </summary>
    class EditTextCommand : ICommand
    {
        string _InitialString;
        string _FinalString;
        DrawingSurface _Container;
        ExtendedTextBlock _TextElement;
        int _NumLevel;
        List<ElemDibujo> _elemts;

        public EditTextCommand(string initString, string finalString, ExtendedTextBlock uiTextElement, DrawingSurface container)
        {
            _InitialString = initString;
            _FinalString = finalString;
            _TextElement = uiTextElement;
            _Container = container;
            _NumLevel = 1;
        }
        public int Execute()
        {
            _TextElement.Text = _FinalString;
            return 1;
        }
        public int UnExecute()
        {
            _TextElement.Text = _InitialString;
            return 1; 
        }
        public string GetNameOp()
        {
            return GetType().Name + ", Edit text";
        }
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region EDIT TEXT PROPERTIES
    /// <summary>
    /// Sets or clears one style flag: 'B' for bold, 'I' for italic or 'U' for underline; any other
    /// character does nothing. Only the final state is stored, so UnExecute writes the opposite
    /// value. For example, finalState true for 'B' makes UnExecute set Normal weight, whatever
    /// weight the text had before.
    /// </summary>
    class EditTextPropertiesCommand : ICommand
    {
        char _Property;
        bool _FinalState;
        DrawingSurface _Container;
        ExtendedTextBlock _TextElement;
        int _NumLevel;
        List<ElemDibujo> _elemts;

        public EditTextPropertiesCommand(char prop, bool finalState, ExtendedTextBlock uiTextElement, DrawingSurface container)
        {
            _Property = prop;
            _FinalState = finalState;
            _TextElement = uiTextElement;
            _Container = container;
            _NumLevel = 1;
        }
        public int Execute()
        {
            switch (_Property)
            {
                case 'B': if (_FinalState) _TextElement.FontWeight = System.Windows.FontWeights.Bold;
                    else _TextElement.FontWeight = System.Windows.FontWeights.Normal;
                    break;
                case 'I': if (_FinalState) _TextElement.FontStyle = System.Windows.FontStyles.Italic;
                    else _TextElement.FontStyle = System.Windows.FontStyles.Normal;
                    break;
                case 'U': if (_FinalState) _TextElement.TextDecorations = System.Windows.TextDecorations.Underline;
                    else _TextElement.TextDecorations = null;
                    break;
            }
            return 1;
        }
        public int UnExecute()
        {
            switch (_Property)
            {
                case 'B': if (_FinalState) _TextElement.FontWeight = System.Windows.FontWeights.Normal;
                    else _TextElement.FontWeight = System.Windows.FontWeights.Bold;
                    break;
                case 'I': if (_FinalState) _TextElement.FontStyle = System.Windows.FontStyles.Normal;
                    else _TextElement.FontStyle = System.Windows.FontStyles.Italic;
                    break;
                case 'U': if (_FinalState) _TextElement.TextDecorations = null;
                    else _TextElement.TextDecorations = System.Windows.TextDecorations.Underline;
                    break;
            }
            return 1;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", Edit text prop.";
        }
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region EDIT TEXT FONT and SIZE
    /// <summary>
    /// Switches font family ('F') or font size ('S') between two captured strings. A family is
    /// built from its name. A size is read with double.Parse, which uses the current culture:
    /// "12,5" gives 12.5 only where comma is the decimal separator, and text that is not a number
    /// throws FormatException.
    /// </summary>
    class EditTextFontAndSize : ICommand
    {
        char _Property;
        string _InitialState;
        string _FinalState;
        DrawingSurface _Container;
        ExtendedTextBlock _TextElement;
        int _NumLevel;
        List<ElemDibujo> _elemts;

        public EditTextFontAndSize(char Property, string iniState, string finalState, ExtendedTextBlock txtElement, DrawingSurface container)
        {
            _Property = Property;
            _InitialState = iniState;
            _FinalState = finalState;
            _TextElement = txtElement;
            _Container = container;
            _NumLevel = 1;
        }
        public int Execute()
        {
            switch (_Property)
            {
                case 'F': _TextElement.FontFamily = new System.Windows.Media.FontFamily(_FinalState); break;
                case 'S': _TextElement.FontSize = double.Parse(_FinalState); break;
            }
            return 1;
        }

        public int UnExecute()
        {
            switch (_Property)
            {
                case 'F': _TextElement.FontFamily = new System.Windows.Media.FontFamily(_InitialState); break;
                case 'S': _TextElement.FontSize = double.Parse(_InitialState); break;
            }
            return 1;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", Edit text font/size";
        }
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region EDIT LINE PROPERTIES
    /// <summary>
    /// Sets both endpoints of a Line and, when the position on the canvas changed, its Canvas.Left
    /// and Canvas.Top as well. X1 to Y2 are measured from the line's canvas position, so endpoints
    /// and position are restored together. For example, ends (0,0)-(50,0) changed to (0,0)-(80,10)
    /// with the position unchanged only rewrite the endpoints.
    /// </summary>
    class EditLinePropertiesCommand : ICommand
    {
        ElemDibujo _e_d;
        Point _pointIniAntes;
        Point _pointFinAntes;
        Point _pointIniDespues;
        Point _pointFinDespues;
        Point _posAntes;
        Point _posDespues;
        DrawingSurface _Container;
        int _NumLevel;
        List<ElemDibujo> _elemts;

        public EditLinePropertiesCommand(ElemDibujo e_d, Point CanvasPosIni, Point CanvasPosFin, Point posIniAntes, Point posFinAntes, Point posIniDespues, Point posFinDespues, DrawingSurface container)
        {
            _NumLevel = 1;
            _pointIniAntes = posIniAntes;
            _pointFinAntes = posFinAntes;
            _pointIniDespues = posIniDespues;
            _pointFinDespues = posFinDespues;
            _posAntes = CanvasPosIni;
            _posDespues = CanvasPosFin;
            _e_d = e_d;
            _Container = container;
            _elemts = new List<ElemDibujo>();
            _elemts.Add(e_d);
        }
        public int Execute()
        {
            // elem must be a Line: the as cast gives null for any other type, and the next line
            // then throws.
            Line ln = _e_d.elem as Line;
            ln.X1 = _pointIniDespues.X;
            ln.Y1 = _pointIniDespues.Y;
            ln.X2 = _pointFinDespues.X;
            ln.Y2 = _pointFinDespues.Y;
            // The position is written only when the before and after positions differ. An edit
            // that changes only the endpoints leaves Canvas.Left and Canvas.Top untouched.
            if (_posAntes != _posDespues)
            {
                Canvas.SetLeft(ln, _posDespues.X);
                Canvas.SetTop(ln, _posDespues.Y);
            }
            return 1;
        }
        public int UnExecute()
        {
            Line ln = _e_d.elem as Line;
            ln.X1 = _pointIniAntes.X;
            ln.Y1 = _pointIniAntes.Y;
            ln.X2 = _pointFinAntes.X;
            ln.Y2 = _pointFinAntes.Y;
            if (_posAntes != _posDespues)
            {
                Canvas.SetLeft(ln, _posAntes.X);
                Canvas.SetTop(ln, _posAntes.Y);
            }
            return 1;
        }
        public string GetNameOp()
        {
            return GetType().Name + ", Change extremes properties";
        }
        public void SetLevelInMultilevel(int level) { _NumLevel = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region INSERT IN SVG
    /// <summary>
    /// Adds a drawing element's base record to an SVG's element list and, when one is given, its
    /// HMI data object to the SVG. Execute adds the data object first and then the element, and
    /// UnExecute removes them in the same order. List.Add allows duplicates, so each Execute
    /// appends another entry, while each UnExecute removes only the first matching one.
    /// </summary>
    class InsertInSVGCommand : ICommand
    {
        EditorConsola _ec;
        SVG _destSVG;
        ElementoBaseDibujo _ebd;
        HMIDataObject _hdo;
        int _NumElem;
        List<ElemDibujo> _elemts;

        public InsertInSVGCommand(EditorConsola ec, SVG destSVG, ElementoBaseDibujo ebd, HMIDataObject hdo, int numElem)
        {
            _ec = ec;
            _destSVG = destSVG;
            _ebd = ebd;
            _hdo = hdo;
            _NumElem = numElem;
            _elemts = new List<ElemDibujo>();
            // ebd must not be null, and its linkedElemDibujo is cast with as, so a link that is
            // not an ElemDibujo puts null in the list.
            _elemts.Add(ebd.linkedElemDibujo as ElemDibujo);
        }
        public int Execute()
        {
            if (_hdo != null) HMIDataObjMngr.AddHDO2Svg(_hdo, _destSVG);
            _destSVG.svgListElements.Add(_ebd);
            return _NumElem;
        }

        public int UnExecute()
        {
            if (_hdo != null) HMIDataObjMngr.RemoveHDOFromSvg(_hdo, _destSVG);
            // The Contains check lets UnExecute run when the element is not in the list without
            // changing the list.
            if (_destSVG.svgListElements.Contains(_ebd)) _destSVG.svgListElements.Remove(_ebd);
            return _NumElem;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", InsertInSVG";
        }
        public void SetLevelInMultilevel(int level) { _NumElem = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
    #region VISIBILITY
    /// <summary>
    /// Switches an element's OnSLD and OnPosition flags between the _vie pair and the _nue pair.
    /// Each method first writes the target pair into positionConf. It then calls UpdateVisibility
    /// on the active page with the pair being replaced, so that call gets both the new
    /// configuration, through _ed, and the previous flags.
    /// </summary>
    class VisibilityCommand : ICommand
    {
        ElemDibujo _ed;
        int _NumElem;
        bool _OnSLD_vie;
        bool _OnSLD_nue;
        bool _OnPos_vie;
        bool _OnPos_nue;
        List<ElemDibujo> _elemts;

        public VisibilityCommand(ElemDibujo ed, int numElem, bool OnSLD_vie, bool OnSLD_nue, bool OnPos_vie, bool OnPos_nue)
        {
            _ed = ed;
            _NumElem = numElem;
            _OnSLD_vie = OnSLD_vie;
            _OnSLD_nue = OnSLD_nue;
            _OnPos_vie = OnPos_vie;
            _OnPos_nue = OnPos_nue;
            _elemts = new List<ElemDibujo>();
            _elemts.Add(ed);
        }

        public int Execute()
        {
            PositionElementInfo cf = _ed.positionConf;
            cf.OnSLD = _OnSLD_nue;
            cf.OnPosition = _OnPos_nue;
            // The page comes from the element's mainEditor at the time the command runs, so it is
            // whichever page is active then.
            PosMngr.UpdateVisibility(_ed.mainEditor.GetActivePage(), _ed, _OnSLD_vie, _OnPos_vie, false);
            return _NumElem;
        }

        public int UnExecute()
        {
            PositionElementInfo cf = _ed.positionConf;
            cf.OnSLD = _OnSLD_vie;
            cf.OnPosition = _OnPos_vie;
            // Passes the _nue flags, the values being replaced on undo, mirroring how Execute
            // passes the _vie flags.
            PosMngr.UpdateVisibility(_ed.mainEditor.GetActivePage(), _ed, _OnSLD_nue, _OnPos_nue, false);
            return _NumElem;
        }

        public string GetNameOp()
        {
            return GetType().Name + ", Visibility";
        }
        public void SetLevelInMultilevel(int level) { _NumElem = level; }

        public List<ElemDibujo> Elemts { get => _elemts; set => _elemts = value; }
    }
    #endregion
}
