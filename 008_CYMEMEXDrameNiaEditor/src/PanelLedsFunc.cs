using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Keyboard moves of LED lines and panel buttons, plus the grid arithmetic behind them.
    /// </summary>
    public static class PanelLedsFunc
    {
        /// <summary>
        /// Manages the movement of LEDs configured in panels with keyboard commands Ctrl + 'Arrow Keys'.
        /// </summary>
        /// <param name="ed"></param>
        /// <param name="drPage"></param>
        /// <param name="lElems"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static bool Move(EditorConsola ed, DrawingPage drPage, List<FrameworkElement> lElems, KeyEventArgs args)
        {
            //movemos leds
            if (drPage.pageSubType == "Leds")
            {                
                // Ctrl is read from the keyboard state, because args.Key holds the arrow key.
                if (ed.IsLedLineSelected() && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    switch (args.Key)
                    {
                        //mover a la derecha
                        case Key.Right:
                            (lElems[0] as LedLine).homeLedsBlock.SwapElemsPos(lElems[0], PrgDef.relMovement.Right);
                            drPage.isModified = true;
                            break;
                        //mover a la izquierda
                        case Key.Left:
                            (lElems[0] as LedLine).homeLedsBlock.SwapElemsPos(lElems[0], PrgDef.relMovement.Left);
                            drPage.isModified = true;
                            break;
                        //mover hacia arriba
                        case Key.Up:
                            (lElems[0] as LedLine).homeLedsBlock.SwapElemsPos(lElems[0], PrgDef.relMovement.Top);
                            drPage.isModified = true;
                            break;
                        //mover hacia abajo
                        case Key.Down:
                            (lElems[0] as LedLine).homeLedsBlock.SwapElemsPos(lElems[0], PrgDef.relMovement.Bottom);
                            drPage.isModified = true;
                            break;
                        default:
                            return false;
                    }
                    (lElems[0] as LedLine).homeLedsBlock.CompactLedLines();
                    // The selector is moved only after CompactLedLines, so it lands on the line's
                    // final position.
                    ed.UpdateSelectorPosition(lElems[0], (int)Canvas.GetLeft(lElems[0]), (int)Canvas.GetTop(lElems[0]));
                    args.Handled = true;
                }
                return true;
            }
            
            //movemos botones
            if (drPage.pageSubType == "Panel")                
            {                
                if (ed.IsPassButtonSelected() && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                    // The arrow must also be held down, in addition to being the key of this
                    // event.
                    if ((drPage.Tag is PanelPage) && (                         
                        Keyboard.IsKeyDown(Key.Right) ||
                        Keyboard.IsKeyDown(Key.Left) ||
                        Keyboard.IsKeyDown(Key.Up) ||
                        Keyboard.IsKeyDown(Key.Down)))
                    {
                        PanelPage pPage = drPage.Tag as PanelPage;
                        PassButton2Page pB0 = lElems[0] as PassButton2Page;
                        int nX = (drPage.Tag as PanelPage).numButX;
                        int nY = (drPage.Tag as PanelPage).numButY;
                        int nB = (drPage.Tag as PanelPage).numBut;

                        int iRow, iColumn;
                        // Row and column are 0-based, derived from the button number; nRow and
                        // nColumn are their 1-based forms.
                        GetRowAndColumn(pB0, nX, out iRow, out iColumn);
                        int nRow = iRow + 1;
                        int nColumn = iColumn + 1;
                        int pos;

                        switch (args.Key)
                        {
                            case Key.Right:
                                // The target must lie in the same row and be numbered no higher
                                // than nB. With nX = 4, iRow = 1 and nColumn = 2, the target is
                                // 1*4 + 3 = 7.
                                if (nX < nColumn + 1 || ((iRow * nX + nColumn + 1) > nB)) return false; 
                                pos = GetNumberFromRowAndColumn(nX, iRow, iColumn + 1);
                                break;
                            case Key.Left:
                                if (iColumn <= 0) return false;
                                pos = GetNumberFromRowAndColumn(nX, iRow, iColumn - 1); 
                                break;
                            case Key.Up:
                                if (iRow <= 0) return false;
                                pos = GetNumberFromRowAndColumn(nX, iRow - 1, iColumn); 
                                break;
                            case Key.Down:
                                // A row below must exist, and the button under this one, numbered
                                // (iRow + 1) * nX + nColumn, must not pass nB.
                                if (nY < nRow + 1 || (((iRow + 1) * nX + nColumn)) > nB ) return false;
                                pos = GetNumberFromRowAndColumn(nX, iRow + 1, iColumn); 
                                break;
                            default:
                                return false;
                        };
                       
                        // After the swap each button's number equals its key again, so
                        // RelocateButtons can place both by key.
                        PanelLedsFunc.SwapButtons(pPage.buttonList, pPage.buttonList[pB0.GetNumber()], pPage.buttonList[pos]);
                        (drPage.Tag as PanelPage).RelocateButtons(nX);
                        drPage.isModified = true;
                        //actualizamos las columnas a los botones que están en uso
                        pPage.FixColumns2UsedButtons();
                        // The selector is updated after the column fit, because that may have
                        // moved the button again.
                        ed.UpdateSelectorPosition(lElems[0], (int)Canvas.GetLeft(lElems[0]), (int)Canvas.GetTop(lElems[0]));
                        // Runs last so each Order matches the final keys.
                        pPage.SyncDataObjects2Buttons();
                        args.Handled = true;
                    }
                }
                return true;
                
            }            
            return false;                     
        }

        /// <summary>
        /// Both lines must be in the list. IndexOf returns -1 otherwise, and the indexer then
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static void Swap(List<LedLine> listItems, LedLine l1, LedLine l2)
        {
            int namePos1 = listItems.IndexOf(l1);
            int namePos2 = listItems.IndexOf(l2);
            listItems[namePos1] = l2;
            listItems[namePos2] = l1;
        }

        /// <summary>
        /// Changes the number of the button passed in b2 by the button passed in b1 in the Panel form. 
        /// </summary>
        /// <param name="buttonList"></param>
        /// <param name="pb1"></param>
        /// <param name="pb2"></param>
        public static void SwapButtons(Dictionary<int, PanelButtonPos> buttonList, PanelButtonPos pb1, PanelButtonPos pb2)
        {
            //primero buscar cual es el número de la posición en la lista
            int pos1 = -1;
            // Keys are found by reference. If either button is missing, nothing changes.
            int pos2 = -1;
            for (int i = 0; i < buttonList.Count; i++)
            {
                if (buttonList.ElementAt(i).Value == pb1)
                {                    
                    pos1 = buttonList.ElementAt(i).Key;
                    break;
                }
            }
            for (int i = 0; i < buttonList.Count; i++)
            {
                if (buttonList.ElementAt(i).Value == pb2)
                {
                    pos2 = buttonList.ElementAt(i).Key;
                    break;
                }
            }                        
            //se cambian los botones
            if (pos1 != -1 && pos2 != -1)
            {
                buttonList[pos1] = pb2;
                buttonList[pos2] = pb1;
                //cambiar los index
                int n = pb1._relButton.GetNumber();
                // Button numbers are exchanged together with the keys, keeping number and key
                // equal.
                pb1._relButton.SetNumber(pb2._relButton.GetNumber());
                pb2._relButton.SetNumber(n);
            }
        }

        /// <summary>
        /// Obtiene la fila y columna según la posición de la lista. Ambos números son base 0
        /// </summary>
        /// <param name="pb"></param>
        /// <param name="totColumns"></param>
        /// <param name="fila"></param>
        /// <param name="columna"></param>
        public static void GetRowAndColumn(PassButton2Page pb, int totColumns, out int fila, out int columna)
        {
            // With 4 columns, button 7 gives (7 - 1) / 4 = row 1 and remainder 2 = column 2.
            Int32 n = pb.GetNumber();            
            //quotient quotient, remainder                        
            fila = Math.DivRem(n - 1, totColumns, out columna);            
        }

        /// <summary>
        /// Establece la nueva posición a partir de la fila y columna            
        /// </summary>
        /// <param name="totColumns"></param>
        /// <param name="idxFila">Números base 0</param>
        /// <param name="idxColumna">Números base 0</param>
        /// <returns></returns>
        public static int GetNumberFromRowAndColumn(int totColumns, int idxFila, int idxColumna)
        {
            // Inverse of GetRowAndColumn. Row 1 and column 2 with 4 columns gives 7.
            return (idxFila * totColumns + idxColumna + 1);                       
        }

        public static void GetNumberFromRowAndColumn(Panels ledPanels, string blockType, string newName)
        {
        }
    }
}
