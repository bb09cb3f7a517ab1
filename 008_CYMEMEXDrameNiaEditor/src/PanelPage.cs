using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.CentralError;
using Cymemex.Common.TracerScreen;
using System.Collections.Generic;
using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using System.Linq;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Grid of numbered panel buttons on one drawing page. Keys of _buttonList are the 1-based
    /// button numbers, and RelocateButtons and SyncDataObjects2Buttons rely on them running
    /// 1..Count with no gaps.
    /// </summary>
    public class PanelPage
    {        
        private EditorConsola _relEditor;
        /// <summary>
        /// The starting grid comes from PanelsDef. SetLayoutDefs may recompute the rows, and
        /// SetNewColumns replaces both values later.
        /// </summary>
        private int _NumButX = PanelsDef._numColumnsAtPanel;
        private int _NumButY = PanelsDef._numRowsAtPanel;
        private DrawingPage _relDrPage;
        private Dictionary<int, PanelButtonPos> _buttonList;
        private PanelLayout _panelLayout;
        private bool _useSameLabelForBlocks;
        private int _TotalNumBut;    //En el caso de no tener layoutDef es igual a _NumButX * _NumButY
        private Size _buttonSize;

        /// <summary>
        /// These spacings feed the initial placement, RelocateButtons, the button size and the page
        /// size, so changing one moves every button and resizes the page. _offsetX is also the gap
        /// left of the first column, and _offsetY the gap above the first row.
        /// </summary>
        private int _offsetX = 30;
        private int _offsetY = 2; //Separacion entre botones vertical
        private int _marginX = 0;
        private int _marginY = 30;

        #region Properties

        public int numButX
        {
            get { return _NumButX; }
        }

        public int numButY
        {
            get { return _NumButY; }
        }

        public int numBut
        {
            get { return _TotalNumBut; }
        }

        public Dictionary<int,PanelButtonPos> buttonList
        {
            get { return _buttonList; }
        }

        public Size buttonSize
        {
            get { return _buttonSize; }
        }

        public bool useSameLabelForBlocks
        {
            get { return _useSameLabelForBlocks; }
        }

        #endregion

        public PanelPage(EditorConsola Editor, DrawingPage relPage)
        {
            TracerScreen.WriteLine("PanelPage()");
            _relEditor = Editor;
            _relDrPage = relPage;
            _useSameLabelForBlocks = false;
            _panelLayout = new PanelLayout();
            _buttonSize = new Size();
            // Button size is fixed once, for a 1024x768 page with the default grid. Later column
            // changes resize the page, not the buttons.
            _buttonSize = GetButtonSizeFixed2PageSize(1024, 768, PanelsDef._numColumnsAtPanel, PanelsDef._numRowsAtPanel);
            // Needs an active block page. The layout ranges and _TotalNumBut must be known before
            // any button is drawn.
            SetLayoutDefs(Editor.superBlockPagesList.ActiveBlockPage.panelDefinitions);
            // PanelLedsFunc.Move finds this object through the drawing page's Tag.
            _relDrPage.Tag = this;
            _buttonList = new Dictionary<int,PanelButtonPos>();            
        }

        public void DrawPanelPage(PageDefinition npDef, string newPageName, string newPageDesc)
        {
            //draw a new page with buttons
            _relEditor.SetDefaultPageNameByType(null, npDef.PageType, npDef.PageSubType, ref newPageName, ref newPageDesc);
            DrawPanelPage();
        }

        /// <summary>
        /// With no list, a new data object is created for every button. With a list, its count must
        /// equal _TotalNumBut, and objects are placed by ascending Order. Returns false on a count
        /// mismatch or on any exception.
        /// </summary>
        public bool DrawPanelPage(ObservableCollection<HMIDataObject> HMIDOList = null)
        {            
            IOrderedEnumerable<HMIDataObject> hmiOrdered = null;
            HMIDataObject hmi = null;
            string sLabel;
            //cargar los botones
            if ((HMIDOList != null) && (HMIDOList.Count != _TotalNumBut))
            {                
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.MENSAJE_ERROR_UIM, "DrawPanelPage: wrong number of buttons " + HMIDOList.Count.ToString() + " != " + _TotalNumBut.ToString());
                return false;
            }           
            
            try
            {
                //se va creando a filas y se va llenando cada fila
                if (HMIDOList != null) hmiOrdered = HMIDOList.OrderBy(hmm => hmm.Order);
                //cargar los botones
                for (int j = 0; j < _NumButY; j++)
                {
                    // The second condition keeps numbering from passing _TotalNumBut when the last
                    // row is only partly filled.
                    for (int i = 0; (i < _NumButX) && ((j * _NumButX + i) < _TotalNumBut); i++)                    
                    {
                        //cargar el boton
                        {
                            PassButton2Page pb = new PassButton2Page(_relEditor, _relDrPage, Constants.BotonPasoA.ButLECNumberReserved);                            
                            pb.SetSize(_buttonSize);
                            // Column i sits at i * (width + 30) + 30 and row j at j * (height + 2)
                            // + 32, using the offsets and margins above.
                            pb.PutInPage(_relDrPage, new Point(i * (_buttonSize.Width + _offsetX) + _offsetX + _marginX, j * (_buttonSize.Height + _offsetY) + _offsetY + _marginY));
                            // Numbers are 1-based and row-major. With 4 columns, row 1 and column
                            // 2 gives 1 + 2 + 4 = 7.
                            pb.SetNumber(1 + i + j * _NumButX);
                            if (HMIDOList == null)
                                hmi = HMIDataObjMngr.CreateDataObject(Constants.LedPanelButtonStereotype, _relDrPage.Svg);
                            else
                                hmi = hmiOrdered.ElementAt(i + (j * _NumButX));

                            pb.dataObj = hmi;                            
                            buttonList.Add(pb.GetNumber(), new PanelButtonPos(pb, hmi));
                            //poner el label
                            string sLabelNotTranslated = (HMIDataObjMngr.GetAttribByName(hmi, "Text") as Attrib).Value.ToString();
                            sLabel = Translation.UITextLookupConverter.AntiTraduccion(sLabelNotTranslated);
                            // An empty text, or one whose untranslated key is MsgLEDPanelEmpty
                            // (compared ignoring case), marks the button reserved. Any other text
                            // marks it active.
                            if (String.IsNullOrEmpty(sLabelNotTranslated) || String.Compare(sLabel, "MsgLEDPanelEmpty", true) == 0)
                            {
                                //se le pone como reservado
                                pb.SetPassButtonOption(PrgDef.posType.MsgReserved);                                                
                            }
                            else
                            {
                                //se le pone como usado
                                pb.SetPassButtonOption(PrgDef.posType.MsgActive);
                            }
                        }
                    }
                }
                // Once all buttons are loaded, the column count may change to suit the last active
                // button.
                FixColumns2UsedButtons();
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.MENSAJE_ERROR_OTRO, "DrawPanelPage - Exception : " + ex.Message);
                return false;               
            }
        }

        /// <summary>
        /// Modifies the initial configuration of the panel
        /// </summary>
        /// <param name="newNumberOfColumns"></param>
        public void SetNewColumns(int newNumberOfColumns)
        {
            int n = 0;            
            // Counts outside the PanelsDef limits are ignored without any message.
            if (newNumberOfColumns < PanelsDef._minButtons || newNumberOfColumns > PanelsDef._maxButtons) return;
            
            _NumButX = newNumberOfColumns;
            // Rows are rounded up. For example, 10 buttons in 4 columns gives 2 remainder 2, so 3
            // rows.
            _NumButY = Math.DivRem(buttonList.Count, _NumButX, out n);
            if (n > 0)
                _NumButY = _NumButY + 1; 
                                    
            // Page sizing reads button 1, so at least one button must already be in the list.
            SetPageSizeFixed2NumberOfButtons();
            RelocateButtons(_NumButX);
        }

        /// <summary>
        /// Redistributes the buttons on the page in rows of the given number of columns
        /// </summary>
        /// <param name="numberOfColumns"></param>
        public void RelocateButtons(int numberOfColumns)
        {            
            // Here x counts rows and y counts columns. Buttons keep their size; only their Canvas
            // position follows their key.
            int x = 0;
            int y = 0;
            for (int i = 1; i <= buttonList.Count; i++)
            {
                PassButton2Page pb = buttonList[i]._relButton;
                Canvas.SetLeft(pb, y * (_buttonSize.Width + _offsetX) + _offsetX + _marginX);
                Canvas.SetTop(pb, x * (_buttonSize.Height + _offsetY) + _offsetY + _marginY);
                y++;
                if (y >= numberOfColumns)
                {
                    y = 0;
                    x++;
                }
            }
        }

        /// <summary>
        /// Sets each section of the defined layout taking into account the configured number of columns
        /// </summary>
        /// <param name="pDef"></param>
        private void SetLayoutDefs(PanelDef pDef)
        {
            // Without layout definitions, a single range covers the whole default grid. A parsable
            // pDef.buttons overrides the total, and rows become total / columns rounded up,
            // e.g. 24 / 4 = 6 and 10 / 4 = 3.
            _TotalNumBut = _NumButX * _NumButY;
            if (pDef == null || pDef.layoutDefs == null)
            {
                _panelLayout.Add(_NumButY * _NumButX, _NumButX, _NumButY);                
            }
            else
            {
                //se le pasan los valores de las definiciones del panel
                for (int i = 0; i < pDef.layoutDefs.Count; i++) _panelLayout.Add(pDef.layoutDefs[i]._buttons, pDef.layoutDefs[i]._columns, pDef.layoutDefs[i]._rows);                
                //poner el total de botones
                if (!String.IsNullOrEmpty(pDef.buttons))
                {
                    Int32 n=0;
                    if (CYMEMEX_HMI_Parse.GetInt(pDef.buttons, ref n))
                    {
                        _TotalNumBut = n;
                        _NumButY = _TotalNumBut / _NumButX;
                        if (_TotalNumBut % _NumButX != 0) _NumButY++;
                    }
                }
            }
        }

        /// <summary>
        /// Tomando en cuenta los botones utilizados (isUsed == true), establece las columnas de manera dinámica
        /// ocupando solo la necesaria y ajusta el resto de resolución para que queden mas grandes
        /// </summary>
        public bool FixColumns2UsedButtons()
        {
            // Returns true only when the column count actually changed, which also re-lays out the
            // page. With no active button, nb is 0 and the smallest layout range is chosen.
            int nb = GetLastUsedButton();
            int nbx = _panelLayout.GetNumColumns(nb);
            if (_NumButX != nbx)
            {
                SetNewColumns(nbx);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Busca cual es la posición del último botón en uso, para usarlo como referencia para calcular el número de columnas necesarias para la página
        /// </summary>
        public int GetLastUsedButton()
        {
            // Highest key among active buttons, or 0 when none is active.
            int pos = 0;
            for (int i = 0; i < _buttonList.Count; i++)
            {
                if (_buttonList.ElementAt(i).Value._relButton.IsActive)
                    if (_buttonList.ElementAt(i).Key > pos)
                        pos = _buttonList.ElementAt(i).Key;
            }
            return pos;
        }

        /// <summary>
        /// Cuenta los botones en uso
        /// </summary>
        public int GetNumberUsedButtons()
        {
            int pos = 0;
            for (int i = 0; i < _buttonList.Count; i++)
            {
                if (_buttonList.ElementAt(i).Value._relButton.IsActive)
                    pos++;
            }
            return pos;
        }


        /// <summary>
        /// Reordena los botones deshabilitados al final de la lista y reasigna los indices
        /// </summary>
        public void CompactUsedButtons()
        {
            // Active buttons go first, then inactive ones, each group in the order the dictionary
            // enumerates them. All are then renumbered 1..Count.
            List<PanelButtonPos> liButUsed = new List<PanelButtonPos>();
            List<PanelButtonPos> liButDisabled = new List<PanelButtonPos>();

            int j_u = 0;
            int j_d = 0;
            //listas de utilizados y no utilizados
            for (int i = 0; i < _buttonList.Count; i++)
            {
                if (_buttonList.ElementAt(i).Value._relButton.IsActive)
                {
                    j_u = j_u + 1;
                    liButUsed.Add(_buttonList.ElementAt(i).Value);
                }
                else
                {
                    j_d = j_d + 1;
                    liButDisabled.Add(_buttonList.ElementAt(i).Value);   
                }                    
            }
            //reordenar las listas = primero los usados y luego los no usados
            //recargar la lista            
            _buttonList.Clear();

            // The list was cleared first so the new keys cannot collide with the old ones.
            for (int i = 0; i < liButUsed.Count; i++)
            {
                liButUsed[i]._relButton.SetNumber(i+1);
                _buttonList.Add(i + 1, liButUsed[i]);
            }
            for (int i = 0; i < liButDisabled.Count; i++)
            {
                liButDisabled[i]._relButton.SetNumber(liButUsed.Count + i + 1);
                _buttonList.Add(liButUsed.Count + i + 1, liButDisabled[i]);
            }

            // Relocate and sync only after renumbering, since both walk keys 1..Count.
            RelocateButtons(_NumButX);

            //Resincronizar los datos de posición de cada botón llenando el campo "Order" del objeto Label
            SyncDataObjects2Buttons();
        }

        /// <summary>
        /// Writes Order = key - 1 so a later DrawPanelPage puts every data object back on the same
        /// button.
        /// </summary>
        public void SyncDataObjects2Buttons()
        {
            //Resincronizar los datos de posición de cada botón llenando el campo "Order" del objeto Label
            for (int i = 0; i < buttonList.Count; i++)
            {
                HMIDataObject hmi = _buttonList[i + 1]._relDataObj;
                //cambiar el atributo "Order"                
                hmi.Order = i;
            }
        }

        #region Private Members

        /// <summary>
        /// Example with 4 columns and 6 rows: width (1024 - 0 - 30*5) / 4 = 218, height (768 - 60 -
        /// 2*7) / 6 = 115, both truncated.
        /// </summary>
        private Size GetButtonSizeFixed2PageSize(double pageWidth, double pageHeight, int defNButX, int defNButY)
        {
            int bW = (int)((pageWidth - 2 * _marginX - _offsetX * (defNButX + 1)) / defNButX);
            int bH = (int)((pageHeight - 2 * _marginY - _offsetY * (defNButY + 1)) / defNButY);
            return new Size(bW, bH);
        }        

        private void SetPageSizeFixed2NumberOfButtons()
        {
            Size s = new Size();
            // This is the inverse of the button size formula: the button sizes plus margins, plus
            // one offset more than the number of columns or rows.
            s.Width = _buttonList[1]._relButton.Width * _NumButX + 2 * _marginX + _offsetX * (_NumButX + 1);
            s.Height = _buttonList[1]._relButton.Height * _NumButY + 2 * _marginY + _offsetY * (_NumButY + 1); 
            _relDrPage.SetDrawingPageSize(s);
        }

        #endregion
    }

    /// <summary>
    /// Parallel lists holding one entry per range: up to numButtons buttons are laid out in
    /// numColumns columns, over numRows rows.
    /// </summary>
    public class PanelLayout
    {
        private List<int> _numButtonsList;
        private List<int> _numColumnsList;
        private List<int> _numRowsList;

        public PanelLayout()
        {
            TracerScreen.WriteLine("PanelLayout()");
            this._numButtonsList = new List<int>();
            this._numColumnsList = new List<int>();
            this._numRowsList = new List<int>();
        }

        public void Add(int numButtons, int numColumns, int numRows)
        {
            //si es la definición por defecto no hay nada que hacer
            if (numColumns == 0 || (numButtons == 0 && numRows == 0)) return;
            // Entries with zero columns, or with neither a button count nor a row count, were
            // dropped above.
            _numColumnsList.Add(numColumns);
            // A missing button count is taken as columns * rows.
            if (numButtons == 0) numButtons = numColumns * numRows;
            _numButtonsList.Add(numButtons);
            if (numRows == 0)
            {
                // A missing row count is rounded up. For example, 10 buttons in 4 columns gives 3
                // rows.
                numRows = numButtons / numColumns;
                if (numButtons % numColumns != 0) numRows++;
            }
            _numRowsList.Add(numRows);
        }

        /// <summary>
        /// Returns the number columns corresponding to the range where the buttons are located
        /// </summary>
        /// <param name="numButtons"></param>
        /// <returns></returns>
        public int GetNumColumns(int numButtons)
        {
            // Chooses the smallest range that still holds numButtons and is no larger than
            // _maxButtons; among equal ranges the later entry wins. With ranges 8 to 2 columns and
            // 16 to 4 columns, 10 buttons gives 4. If no range fits, _maxButtons is returned as
            // the column count.
            int nb, nc;
            nb = nc = PanelsDef._maxButtons;
            for (int i = 0; i < _numButtonsList.Count; i++)
            {
                if (_numButtonsList[i] < numButtons) continue;
                if (_numButtonsList[i] > nb) continue;
                nb = _numButtonsList[i];
                nc = _numColumnsList[i];
            }
            return nc;
        }
    }
}
