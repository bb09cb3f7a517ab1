/*
 * Runs the application options dialog in response to events from the Prism event aggregator. The
 * dialog edits a copy of the current options held in the static OpcionesClon. When the dialog is
 * accepted, that copy becomes the current options, is written to the local options file, and its
 * attributes are broadcast as a name-value map. Loading defaults resets attribute values on the
 * current options, saves them, and then reopens the dialog on a fresh copy. A single option or the
 * language code can also be changed directly on the current options and saved.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.OptionsDataModel;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Enumerable = System.Linq.Enumerable;
using System;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using ApplicationOptionsManager;
using System.Collections.Generic;
using Cymemex.Common.TracerScreen;

namespace ApplicationOptions
{
    [ModuleAttribute(ModuleName = "Module_Options", OnDemand = true)]
    public class AppOptionsChange : IModule
    {
        /// <summary>
        /// Working copy shared by all handlers. UpdateOptionsChanges and CargaOpcionesDefault_2
        /// read it without a null check, so MuestraOpciones or CargaOpcionesDefault must set it
        /// first.
        /// </summary>
        public static AppOptions OpcionesClon;

        /// <summary>
        /// Initializes the module and subscribes to the option events.
        /// </summary>
        public void Initialize()
        {
            var eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

            eventAggregator.GetEvent<ShowAppOptionsEvent>().Subscribe(MuestraOpciones);
            eventAggregator.GetEvent<OKChangeAppOptions>().Subscribe(UpdateOptionsChanges);
            eventAggregator.GetEvent<AppOptionsLoadDefault>().Subscribe(CargaOpcionesDefault);
            // This handler runs for every IEDFeatures window that closes, and CheckResult acts
            // only on the ones opened with this module's caller name.
            eventAggregator.GetEvent<IEDFeaturesModuleWindowClose>().Subscribe(CheckResult);
            eventAggregator.GetEvent<LanguageChangedEvent>().Subscribe(UpdateLanguage);
        }


        public static void MuestraOpciones(string moduleCallerName)
        {
            // Edits go to a copy, so a cancelled dialog leaves CurOpciones unchanged; the copy
            // replaces it only in UpdateOptionsChanges.
            OpcionesClon = ApplicationOptionsManager.AppOptionsManager.CurOpciones.CloneDataUnit(1).Single() as AppOptions;

            if (ApplicationOptionsManager.Options.DinOpts.ShowCustomSettings)
            {
                ApplicationOptionsManager.AppOptionsManager.UpdateCustomOption(OpcionesClon, false);
            }

            Cymemex.Common.ICFDataManager.Operators.DataOperators.SetHierarchy(OpcionesClon);




            var info = new InfoSource();
            info.ModuleName = "IEDFeatures";
            info.VisualType = "Features";
            info.WindowType = "Dialog";
            info.ShowMenuButtonsIfDialog = true;
            // CheckResult compares this name with "Module_Options" when the window closes, so any
            // other caller name means an accepted dialog is not applied here.
            info.CallerModuleName = moduleCallerName;
            info.WindowTitle = Translation.UITextLookupConverter.Traduccion("Options");

            // The dialog opens on the copy's first direct child, so the options must have at least
            // one child.
            info.SelectedElement = OpcionesClon.getAllChildren[0];

            var sectionViewChangeEvent = UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<ICFSectionViewChangeEvent>();
            sectionViewChangeEvent.Publish(info);
        }

        public static void UpdateOptionsChanges(object obj)
        {
                // The working copy itself becomes the current options, so OpcionesClon and
                // CurOpciones are the same object until MuestraOpciones clones again.
                ApplicationOptionsManager.AppOptionsManager.CurOpciones = OpcionesClon;
            
            ApplicationOptionsManager.AppOptionsManager.SerializeOptions(GlobalVariables.AppLocalOptionsFile, OpcionesClon);
            var lAttribs = OpcionesClon.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>();
            Dictionary<string, string> OpcionesClonNameValue = new Dictionary<string, string>();
            try
            {

                foreach (var at in lAttribs)
                {
                    // Add throws on a repeated attribute name, and ToString throws on a null
                    // value. Either error ends the loop and is reported, and the map published
                    // below then holds only the attributes added before the failure.
                    OpcionesClonNameValue.Add(at.Name, at.Value.ToString());
                }

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("AppOptionsChange - UpdateOptionsChanges - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
            }
            UnitySingleton.Container.Resolve<IEventAggregator>().GetEvent<MasterAppOptionsChanged>().Publish(OpcionesClonNameValue);
            LastOpeningConfigs.EventAggregator.GetEvent<ReleaseMenuRecentConfigsEvent>().Publish(null);
        }

        private static void CargaOpcionesDefault(object o)
        {
            // No clone is made here. Defaults are written into the current options themselves and
            // saved by CargaOpcionesDefault_2, and only then does MuestraOpciones open the dialog
            // on a new copy of the reset values.
            OpcionesClon = ApplicationOptionsManager.AppOptionsManager.CurOpciones;
            CargaOpcionesDefault_2("go");

            MuestraOpciones("Module_Options");
        }



        private static void CheckResult(InfoSource result)
        {
            if (result.CallerModuleName == "Module_Options")
            {
                // A null or false ReturnValue, for example from a cancelled dialog, leaves the
                // working copy unapplied.
                if ((bool?)result.ReturnValue == true)
                    UpdateOptionsChanges(null);
            }
        }

        public static void CargaOpcionesDefault_2(object o)
        {
            TracerScreen.WriteLine("CargaOpcionesDefault_2()");

            // OpcionesClon is set by MuestraOpciones and CargaOpcionesDefault.
            var lAttribs = OpcionesClon.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>();

            try
            {

                foreach (var at in lAttribs)
                {
                    // Attributes without a default keep their value. For example, Value 5 with
                    // DefaultValue null stays 5, while Value 5 with DefaultValue 3 becomes 3.
                    if (at.DefaultValue != null)
                        at.Value = at.DefaultValue;
                }

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("AppOptionsChange - CargaOpcionesDefault_2 - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
            }
            // This runs even if resetting failed part way, so values reset before the error are
            // still applied, saved and published.
            UpdateOptionsChanges(null);

        }

        public static void UpdateAndSaveOption(string name, string value)
        {
            TracerScreen.WriteLine("UpdateAndSaveOption(name={0},value={1})", name, value);
            var lAttribs = ApplicationOptionsManager.AppOptionsManager.CurOpciones.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>();

            try
            {

                foreach (var at in lAttribs)
                {
                    // The name match ignores case and stops at the first match, so a later
                    // attribute with the same name is left unchanged.
                    if (String.Compare(at.Name, name, true) == 0)
                    {
                        at.Value = value;
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("UpdateAndSaveOption - Excepcion : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            // The file is rewritten even when no attribute matched the name.
            ApplicationOptionsManager.AppOptionsManager.SerializeOptions(GlobalVariables.AppLocalOptionsFile, ApplicationOptionsManager.AppOptionsManager.CurOpciones);

        }

        public static void UpdateLanguage(string newVal)
        {
            TracerScreen.WriteLine("UpdateLanguage(newVal={0})", newVal);
            // This name match is case-sensitive, unlike the one in UpdateAndSaveOption, and
            // SingleOrDefault throws if more than one attribute has this name.
            var languageAttrib = ApplicationOptionsManager.AppOptionsManager.CurOpciones.GetAllChildrenDeep().OfType<Attrib>().SingleOrDefault(at => at.Name == "AppLanguageCode");

            if (languageAttrib != null)
            {

                // The file write is skipped when the stored code already equals newVal.
                if (String.Compare(languageAttrib.Value.ToString(), newVal) != 0)
                {
                    languageAttrib.Value = newVal;
                    ApplicationOptionsManager.AppOptionsManager.SerializeOptions(GlobalVariables.AppLocalOptionsFile, ApplicationOptionsManager.AppOptionsManager.CurOpciones);
                }
            }
        }

    }
}
