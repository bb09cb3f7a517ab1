/*
 * Names the two transfer directions, export and import, each tagged with a Description text.
 */
using System.ComponentModel;
using Cymemex.Common.ICFDataManager.Models;
using System.Windows;

#pragma warning disable 1591

namespace AlneVio
{
    [Description("Export_Import")]
    public enum ExpImp
    {
      [Description("Export")]
      Export,

      [Description("Import")]
      Import
    }
#pragma warning restore 1591
}
