/*
 * Holds a plain position record for a graph cell, covering position, size, label position, label
 * colors and scale, set through one of two constructors with no further logic.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;

namespace Cymemex.Common.ICFDataManager.Operators
{
    /// <summary>
    /// Стандартная позиция еще не раскладанной ячейки на графе.
    /// </summary>
    public class graphPos
    {
        /// <summary>
        /// All members are public fields that callers read and write directly.
        /// </summary>
        public double posX;
        public double posY;
        public double sizX;
        public double sizY;
        public double labelPosX;
        public double labelPosY;
        public string labelBackColor;
        public string labelFrontColor;
        /// <summary>
        /// Defaults to 1, and both constructors set it explicitly.
        /// </summary>
        public double scale = 1;

        public graphPos(double sc, double x, double y, double sx, double sy, double lx, double ly, string bc, string fc)
        {
            scale  = sc;
            posX    = x;
            posY    = y;
            sizX    = sx;
            sizY    = sy;
            labelPosX = lx;
            labelPosY = ly;
            labelBackColor = bc;
            labelFrontColor = fc;
        }

        /// <summary>
        /// Only position and scale are set; sizes and label positions stay 0 and both colors stay
        /// null.
        /// </summary>
        public graphPos(double x, double y)
        {
            scale = 1;
            posX = x;
            posY = y;
        }
    }
}
