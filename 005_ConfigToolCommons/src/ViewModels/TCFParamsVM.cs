/*
 * Concrete TCF output view model whose single command either creates a new total configuration
 * file or updates an existing one, depending on the parent's IsCreateTCF flag. The command's
 * can-execute check also gathers state: it reads the IED name from the parent's SCD parameter and
 * builds FullFileName, and the execute step then uses both values.
 */
using ConfigToolCommons.Functions;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Wpf.Commands;

namespace ConfigToolCommons.ViewModels
{
    public class TCFParamsVM : TCFParams
    {
        public TCFParamsVM(TCFVM obj)
        {
            Desc = "TCF";
            Parent = obj;
        }
        public ICommand TCFCommand
        {
            // A new DelegateCommand is built on every read of the property.
            get { return new DelegateCommand(CreateUpdateTCF, CanCreateUpdateTCF); }
        }
        private bool CanCreateUpdateTCF()
        {
            bool parcialResult = false;
            // Single throws if the parent has no parameter list of type SCD or more than one.
            IEDName = Parent.ParameterLists.Single(f => f.Type == "SCD").ParameterIEDName.IEDName;

            if (String.IsNullOrEmpty(DestinationFolder) ||
                String.IsNullOrEmpty(TotalConfigurationFileName))
            {
                return false;
            }

            // Joins the parts with a backslash; for example, folder C:\Out and name a.tcf give
            // C:\Out\a.tcf.
            FullFileName = DestinationFolder + "\\" + TotalConfigurationFileName;

            if (Parent.IsCreateTCF)
            {
                parcialResult = TCFFunctions.IsValidParametersCreateTCF(FullFileName, Parent.GetFileName("SCD"), IEDName, Parent.GetFileName("FileSET"), Parent.GetFileName("DPF"), Parent.GetFileName("CID/IID/ICD"));
            }
            else
            {
                parcialResult = TCFFunctions.IsValidParametersUpdateTCF(Parent.GetFileName("TCF"), Parent.GetFileName("SCD"), IEDName, Parent.GetFileName("FileSET"), Parent.GetFileName("DPF"), FullFileName);
            }
            return parcialResult;
        }
        protected void CreateUpdateTCF()
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (String.IsNullOrEmpty(System.IO.Path.GetExtension(TotalConfigurationFileName)))
            {
                TotalConfigurationFileName += ".tcf";
                FullFileName = DestinationFolder + "\\" + TotalConfigurationFileName;
            }

            // Create passes the CID/IID/ICD file and uses FullFileName as its target; update
            // passes the existing TCF and writes the result to FullFileName.
            if (Parent.IsCreateTCF)
            {
                TCFFunctions.CreateTCF(FullFileName, Parent.GetFileName("SCD"), IEDName, Parent.GetFileName("CID/IID/ICD"), Parent.GetFileName("FileSET"), Parent.GetFileName("DPF"), true);
            }
            else
            {
                TCFFunctions.UpdateTCF(Parent.GetFileName("TCF"), Parent.GetFileName("SCD"), IEDName, Parent.GetFileName("FileSET"), Parent.GetFileName("DPF"), FullFileName, true);
            }
        }
    }
}
