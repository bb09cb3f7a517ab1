/*
 * Orders view models by the Order of their underlying DataUnit models and breaks ties with a
 * natural comparison of their Desc text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System;
using Cymemex.Common.TracerScreen;

namespace IEDFeatures.ViewModels
{
    public class OrderComparer : IComparer
    {
        #region members
        private static NaturalStringComparer naturalComp = new NaturalStringComparer();

        #endregion

        #region IComparer Members

        /// <summary>
        /// Both arguments must be CustomViewModelBase instances, because the casts accept no other
        /// type.
        /// </summary>
        public int Compare(object x, object y)
        {
            DataUnit d1 = ((CustomViewModelBase)x).Model;
            DataUnit d2 = ((CustomViewModelBase)y).Model;
            int result = d1.Order.CompareTo(d2.Order);
            // Only equal Order values reach the Desc comparison; otherwise the Order result alone
            // decides.
            if (result == 0)
                return naturalComp.Compare(d1.Desc, d2.Desc);
            else
                return result;
        }

        #endregion
    }
}
