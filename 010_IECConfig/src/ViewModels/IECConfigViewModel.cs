/*
 * Declares the delegate shapes that wire attribute view models to model data: a value getter, a
 * checker for a candidate value, a setter, and a parameterless validity test.
 */
using System.Windows;
using IECConfig.ViewModels.VGroups;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ICFDataManager.Models;
using DataAttribute = Cymemex.Common.ICFDataManager.ModelsCID.DataAttribute;
using IDataAttribute = Cymemex.Common.ICFDataManager.ModelsCID.IDataAttribute;

namespace IECConfig.ViewModels
{
    public delegate object GetValue();
    public delegate bool CheckValue(object value);
    public delegate void SetValue(object value);
    public delegate bool ValidValue();
}
