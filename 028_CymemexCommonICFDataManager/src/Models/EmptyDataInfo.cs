/*
 * Wraps a single DataUnit for display and exposes its name and a description of its parent chain
 * as strings. Both fall back to an empty string when no unit was given.
 */
using System;
using System.ComponentModel;

using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.Models
{
    public class EmptyDataInfo : INotifyPropertyChanged
    {
        private DataUnit _refAttrib;

        public DataUnit RefAttrib
        {
            get { return _refAttrib; }
        }

        public String Name
        {
            get
            {
                if (_refAttrib != null)
                    return _refAttrib.Name;
                else
                    return "";
            }
            // Assigned values are discarded, so Name always comes from the wrapped unit.
            set
            {

            }
        }

        public String Refer
        {
            get
            {
                String refStr = "";

                if (_refAttrib != null)
                {
                    // Recomputed on every read rather than cached.
                    refStr = DataOperators.GetChainedParentsDesc(this._refAttrib);
                }
                return refStr;

            }
            // Like Name's setter, this ignores assignments so the property stays derived from the
            // unit.
            set
            {
            }
        }


        public EmptyDataInfo(DataUnit attr)
        {
            this._refAttrib = attr;
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propName)
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }



    }

}
