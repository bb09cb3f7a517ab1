/*
 * Receive-side tree of files. Each node wraps a DataUnit and builds RXFileVM children for its Item
 * and Group children. Selecting a node disables and deselects everything below it.
 */
using Cymemex.Common.ICFDataManager.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CommsManager.ViewModels
{
    internal class RXFileVM : FileVM
    {
        public RXFileVM(DataUnit file)
            : base(file, null)
        {
            // Children get a null parent, so they never inherit this node's attributes.
            Children = new List<RXFileVM>(file.getAllChildren.Where(ch => ch is Item || ch is Group).Select(f => new RXFileVM(f)));
        }

        public override void AfterSelection()
        {
            // Nodes without attributes leave their descendants untouched.
            if (Attribs.Any())
            {
                foreach (var file in this.ChildrenDeep)
                {
                    file.IsEnabledFile = !this.IsSelected;
                    if (this.IsSelected == true)
                    {
                        // Each deselection runs that child's own AfterSelection, so the rule also
                        // reaches deeper levels.
                        file.IsSelected = false;
                    }
                }
            }
        }
        
        public List<RXFileVM> Children { get; private set; }

        public IEnumerable<RXFileVM> ChildrenDeep
        {
            get
            {
                // Direct children come first, then each child's descendants: for A with children B
                // and C, where B has D, it yields B, C, D.
                return this.Children.Concat(this.Children.SelectMany(ch => ch.ChildrenDeep));
            }
        }

        #region IFileVM implementation
        protected override void FileSelect()
        {
            var f = new FolderBrowserDialog();
            f.Description = "Seleccion de ruta para guardar " + this.Desc;
            f.RootFolder = System.Environment.SpecialFolder.Desktop;
            f.SelectedPath = this.LocalFilePath;
            if (f.ShowDialog() == DialogResult.OK)
                LocalFilePath = f.SelectedPath;
        }
       
        #endregion
    }
}
