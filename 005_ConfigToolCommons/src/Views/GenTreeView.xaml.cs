/*
 * Bundles a model characteristics record, an untyped object and an image so they travel as one
 * unit; the constructor just stores the three values.
 */
using Cymemex.Common.ICFDataManager.Models;
using System.Windows;
using System.Windows.Controls;

namespace ConfigToolCommons.Views
{
    public class LinkedData
    {
        public ModelChars modelChars;
        public object genObj;
        public Image icon;

        public LinkedData(ModelChars newModelChars, object newGenObj, Image newIcon)
        {
            modelChars = newModelChars;
            genObj = newGenObj;
            icon = newIcon;
        }
    }
}
