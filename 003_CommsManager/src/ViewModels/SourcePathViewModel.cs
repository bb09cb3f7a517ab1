/*
 * Lets the user pick one of several source paths. Each path string is wrapped in a PathVM that
 * carries a bindable selection flag. The OK command stays disabled until some path is flagged, and
 * running it copies the flagged entry into SelectedPath.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;

namespace CommsManager.ViewModels
{
    public class SourcePathViewModel : ViewModelBase
    {
        public SourcePathViewModel(IEnumerable<string> sourcePaths)
        {
            SourcePaths = sourcePaths.Select(p => new PathVM(p)).ToList();
        }

        public List<PathVM> SourcePaths { get; set; }
        /// <summary>
        /// This is a plain field, so setting it raises no change notification, and it stays null
        /// unless Done or outside code sets it.
        /// </summary>
        public PathVM SelectedPath;
        public ICommand OkCommand
        {
            get { return new DelegateCommand(Done, CanGiveOk); }
        }

        private void Done()
        {
            // SingleOrDefault throws if more than one path is flagged, so selection must be
            // exclusive.
            SelectedPath = SourcePaths.SingleOrDefault(p => p.IsSelected);
        }

        private bool CanGiveOk()
        {
            return SourcePaths.Any(p => p.IsSelected);
        }

        public class PathVM : ViewModelBase
        {
            public PathVM(string path)
            {
                Path = path;
            }
            public string Path { get; set; }
            private bool _isSelected;

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
