/*
 * Reads service limits from the IED held in MainViewModel.ParentIED, so it works only after a
 * MainViewModel has been constructed. Nested structs group static accessors per service: the
 * maximum counts of data sets, report, GOOSE and log controls, and whether report or log control
 * blocks may be added or removed. It also declares logical node usage kinds and a factory delegate
 * for subscription view models.
 */
using System;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
    public enum LNodeUsages
    {
        Default,
        Goose,
        Internal,
        SampledVal
    };

    public static class Services
    {
        public struct ConfDataSet
        {
            public static uint Max()
            {
                return MainViewModel.ParentIED.Services.ConfDataSet.max;
            }
        }
        
        public struct ConfReportControl
        {
            public static bool EnabledAddRemove()
            {
                // Report controls can be added or removed only when buffer mode is "both" and
                // neither the control block name nor the data set setting is "Fix"; every other
                // combination gives false.
                if (MainViewModel.ParentIED.Services.ConfReportControl.bufMode.Equals("both"))
                    if (!MainViewModel.ParentIED.Services.ReportSettings.cbName.Equals("Fix"))
                        if (!MainViewModel.ParentIED.Services.ReportSettings.datSet.Equals("Fix"))
                            return true;
                return false;
            }

            public static uint Max
            {
                get { return MainViewModel.ParentIED.Services.ConfReportControl.max; }
            }
        }

        public struct GOOSEOut
        {
            public static uint Max()
            {
                return MainViewModel.ParentIED.Services.GOOSE.max;
            }
        }

        public struct ConfLogControl
        {
            public static bool EnabledAddRemove()
            {
                // Log controls can be added or removed unless the control block name or the data
                // set setting is "Fix".
                if (!MainViewModel.ParentIED.Services.LogSettings.cbName.Equals("Fix"))
                    if (!MainViewModel.ParentIED.Services.LogSettings.datSet.Equals("Fix"))
                        return true;
                
                return false;
            }
            public static uint Max()
            {
                return MainViewModel.ParentIED.Services.ConfLogControl.max;
            }
        }
    }
    /// <summary>
    /// The quality reference is optional and defaults to null.
    /// </summary>
    public delegate BaseSubscriptionVM CreateSubscriptionDelegate( 
        BaseSubscriptionContainerVM inputGooses, tExtRef extRef, tExtRef extRefQ=null);
}
