using System.Collections.Generic;
using Cymemex.Comon.XMLLibrary;
using Microsoft.Practices.Prism.Events;
using System.Windows.Controls;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Data.OleDb;
using Cymemex.Common;





namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// Maps each object to one reference string. Keys are compared with the object's own Equals and
    /// GetHashCode, and a null key makes the dictionary throw.
    /// </summary>
    public class objectsAndReferencesList
    {
        private Dictionary<object, string> objectsAndRefsDict;
        public int Count => objectsAndRefsDict.Count;
        public objectsAndReferencesList()
        {
            objectsAndRefsDict = new Dictionary<object, string>();
        }
        /// <summary>
        /// The first reference registered for an object wins. Adding the same object again with
        /// another string is ignored, and Count stays the same.
        /// </summary>
        public void Add(object newObject, string newReference)
        {
            if (!objectsAndRefsDict.ContainsKey(newObject))
            {
                objectsAndRefsDict.Add(newObject, newReference);
            }
        }

        /// <summary>
        /// Index order follows dictionary enumeration, which the framework does not promise to be
        /// insertion order. The index must be non-negative. An index at or past Count leaves obj
        /// and reference unchanged, so callers should preset them to tell a miss apart.
        /// </summary>
        public void GetRefAndObjectAtIndex(int index, ref object obj, ref string reference)
        {
            if (objectsAndRefsDict.Count > index)
            {
                // ElementAt walks the dictionary from the start, so visiting every index in a loop
                // costs quadratic time.
                obj = objectsAndRefsDict.ElementAt(index).Key;
                reference = objectsAndRefsDict.ElementAt(index).Value;
            }
        }

    }
    /// <summary>
    /// Groups object/reference pairs by ldInst. Each inner list is created on the first Add for its
    /// key.
    /// </summary>
    public class lDevicesRef
    {
        private Dictionary<string, objectsAndReferencesList> dictLDevicesRef;
        public int Count => dictLDevicesRef.Count;

        public lDevicesRef()
        {
            dictLDevicesRef = new Dictionary<string, objectsAndReferencesList>();
        }
        /// <summary>
        /// Duplicates are dropped per ldInst only. Add("LD0", a, "r1") then Add("LD0", a, "r2")
        /// keeps one entry with "r1". Add("LD1", a, "r2") stores a second copy under LD1.
        /// </summary>
        public void Add(string ldInst, object Item,string ref2lnType)
        {
            if (!dictLDevicesRef.ContainsKey(ldInst))
            {
                objectsAndReferencesList ObjectsAndRef = new objectsAndReferencesList();
                dictLDevicesRef.Add(ldInst, ObjectsAndRef);
            }
            dictLDevicesRef[ldInst].Add(Item,ref2lnType);
        }

        /// <summary>
        /// Same index rules as objectsAndReferencesList. The index must be non-negative, and an
        /// out-of-range index leaves both ref arguments as they were.
        /// </summary>
        public void GetRefAndObjectAtIndex(int index, ref string reference, ref objectsAndReferencesList ldevs)
        {
            if (dictLDevicesRef.Count > index)
            {
                reference = dictLDevicesRef.ElementAt(index).Key;
                ldevs = dictLDevicesRef.ElementAt(index).Value;
            }
        }

    }
    /// <summary>
    /// Top of a three-level index: access point, then ldInst, then object with its reference. Count
    /// here is the number of access points, not of objects.
    /// </summary>
    public class accessPointRef
    {
        private Dictionary<string, lDevicesRef> dictaccessPointRef;
        public int Count => dictaccessPointRef.Count;
        public accessPointRef()
        {
            dictaccessPointRef = new Dictionary<string, lDevicesRef>();
        }
        
        /// <summary>
        /// Creates missing levels on demand. Two calls with the same access point and ldInst but
        /// different objects give Count 1 here and 2 in the innermost list.
        /// </summary>
        public void Add(string accessPoint, string ldInst, object Item, string ref2lnType)
        {
            if (!dictaccessPointRef.ContainsKey(accessPoint))
            {
                lDevicesRef lDevRef = new lDevicesRef();
                dictaccessPointRef.Add(accessPoint, lDevRef);
            }
            dictaccessPointRef[accessPoint].Add(ldInst, Item, ref2lnType);
        }
        /// <summary>
        /// An out-of-range index leaves reference and ldevs unchanged. A negative index throws from
        /// ElementAt.
        /// </summary>
        public void GetNameAndlDevicesRefAtIndex(int index,ref string reference, ref lDevicesRef ldevs)
        {
            if (dictaccessPointRef.Count > index)
            {
                ldevs = dictaccessPointRef.ElementAt(index).Value;
                reference = dictaccessPointRef.ElementAt(index).Key;
            }
        }
    }

    //Class to pass a pair of strings from one module to another.
    //If we need to pass more than two strings, we must create new classes based on parString.
    public class parString
    {
        public string s1 = "";
        public string s2 = "";

        public parString()
        {
        }

        public parString(string newS1, string newS2)
        {
            s1 = newS1;
            s2 = newS2;
        }
    }

    /// <summary>
    /// ElemAt never returns null.
    /// </summary>
    public static class parStringList
    {
        /// <summary>
        /// Returns a fresh parString with both strings empty when the list is null or i is outside
        /// 0..Count-1. Editing the result in that case changes nothing in the list.
        /// </summary>
        public static parString ElemAt(List<parString> list, int i)
        {
            if (list != null && i >= 0 && i < list.Count)
            {
                return list.ElementAt(i);
            }
            return new parString();
        }
    }
    /// <summary>
    /// The event classes below carry no members. The generic argument is the payload type that
    /// every publisher and subscriber of that event must agree on, so changing it breaks all of
    /// them.
    /// </summary>
    public class ModuleChangeEvent : CompositePresentationEvent<string>
    {

    }

    public class MainMenuChangeEvent : CompositePresentationEvent<object>
    {

    }
    
    /// <summary>
    /// Payload is an InfoSource. Its constructor sets the defaults subscribers see when fields are
    /// left unset.
    /// </summary>
    public class ICFSectionViewChangeEvent : CompositePresentationEvent<InfoSource>
    {

    }

	public class OpenFileEvent : CompositePresentationEvent<string>
	{

	}
	public class ReleaseMenuRecentConfigsEvent : CompositePresentationEvent<object>
	{

	}

	public class AddIedEvent : CompositePresentationEvent<string>
	{

	}

	public class ICFDataChanged : CompositePresentationEvent<object>
	{

	}

	public class ICFLeafActivated : CompositePresentationEvent<object>
	{

	}

	public class SelectElementInTree : CompositePresentationEvent<object>
	{
	}

	public class DeselectElementInTree : CompositePresentationEvent<object>
	{
	}

	public class ToDeveloperErrorEvent : CompositePresentationEvent<object>
	{

	}

	public class CambAnchoMensEvent : CompositePresentationEvent<int>
	{

	}

	public class CambAnchoMensDeveloperEvent : CompositePresentationEvent<int>
	{

	}
	public class ToConsoleEvent : CompositePresentationEvent<object>
	{

	}
    public class ShowOutputEvent : CompositePresentationEvent<string>
    {

    }

    public class HideOutputEvent : CompositePresentationEvent<string>
    {

    }
    public class ToggleOutputAutoHideEvent : CompositePresentationEvent<string>
    {

    }

    public class HideMenuBarEvent : CompositePresentationEvent<bool>
    {

    }

	public class OKChangeAppOptions : CompositePresentationEvent<string>
	{

	}


	public class AppOptionsChanged : CompositePresentationEvent<object>
	{

	}


	public class AppOptionsShowEditChanged : CompositePresentationEvent<object>
	{

	}

	//reservo un evento intercambiar los mismos datos que el AppOptionsChanged
	//sin embargo este viaja en dirección viaja del módulo
	//ZIVIEDFeatures al módulo CymemexIEDAppOptions sólo por este que esta as C: o sea que todos los recibe.
	//cuando tengamos esto resuelto podemos llegar a hacer que este avento viaje y el resto no.
	public class MasterAppOptionsChanged : CompositePresentationEvent<Dictionary<string, string>>
	{

	}

	public class AppOptionsLoadDefault : CompositePresentationEvent<string>
	{

	}

	//Evento enviado por el TreeView cuando selecciona un IED
	public class SelectIEDEvent : CompositePresentationEvent<object>
	{

	}

	//Evento enviado por el TreeView cuando elimina un IED
	public class DeleteIEDEvent : CompositePresentationEvent<object>
	{

	}
	public class DeleteIEDAtComsEvent: CompositePresentationEvent<string>
	{

	}

	//este evento hace que se actualicen los datos de la sip y el co
	//de la configutacion que se pasa como parametro
	public class UpDateSIPCOEvent : CompositePresentationEvent<string>
	{

	}

	//este evento hace que se actualicen los datos de comunicaciones
	// de la configutacion que se pasa como parametro
	public class UpDateCommsEvent : CompositePresentationEvent<string>
	{

	}

	//Evento enviado por el TreeView cuando necesita que se exporte un IED
	public class ExportIEDEvent : CompositePresentationEvent<ExportInfo>
	{

	}

	//Evento enviado por el módulo IEDExport para indicar fin de exportación
	public class EndOperationEvent : CompositePresentationEvent<ResultOpInfo>
	{

	}

	//Evento enviado por el TreeView cuando necesita que se realice la instanciación parcial de un IED
	public class PartialInsIEDEvent : CompositePresentationEvent<object>
	{

	}

	public class CIDImportEvent : CompositePresentationEvent<object>
	{

	}

	public class PROCOME2CPTImportEvent : CompositePresentationEvent<object>
	{

	}

	public class CallGooseInTreeEvent : CompositePresentationEvent<object>
	{

	}

	public class NewSCDEvent : CompositePresentationEvent<object>
	{

	}


	//Evento enviado por el ICFListener cuando se selecciona un DO en el árbol que tenga el atributo ConfRev
	public class CallIEDCopierEvent : CompositePresentationEvent<object>
	{

	}

	//Evento enviado por el ICFListener cuando se selecciona un LN en el árbol
	public class CallIEDCopierFromICFToICFEvent : CompositePresentationEvent<object>
	{

	}


	//Evento enviado por cualquier módulo indicando que se ha cerrado la ventana
	public class IEDFeaturesModuleWindowClose : CompositePresentationEvent<InfoSource>
	{

	}

	//Evento enviado para solicitar la importaciòn de checkConfig
	public class ImportConfigEvent : CompositePresentationEvent<ImportInfo>
	{

	}

	/// <summary>
	/// Shares the ExportInfo payload with ExportIEDEvent, so a field added there reaches both
	/// events.
	/// </summary>
	public class ExportConfigEvent : CompositePresentationEvent<ExportInfo>
	{

	}

	public class VisualRefresh : CompositePresentationEvent<string>
	{

	}

	public class PropertiesRegionVisible : CompositePresentationEvent<bool>
	{

	}

	public class LanguageChangedEvent : CompositePresentationEvent<string>
	{

	}

	public class DDBBChanged : CompositePresentationEvent<object>
	{

	}

	public class UpdateStatusBarEvent : CompositePresentationEvent<string>
	{

	}

	public class ShowAppOptionsEvent : CompositePresentationEvent<string>
	{

	}

	//Evento utilizado para actualizar la ventana de configurar reports
	public class ConfigReportEvent : CompositePresentationEvent<InfoSource>
	{

	}


	//Evento utilizado para actualizar la ventana de instalador de versiones
	public class ProfileInstallerEvent : CompositePresentationEvent<object>
	{

	}

    //Evento utilizado para visualizar los comms
    public class CommsManagerEvent : CompositePresentationEvent<object>
    {

    }

    /// <summary>
    /// Carries the CLIModeInfo of a command-line run, and returnCode travels in the same object.
    /// </summary>
    public class CommsManagerCLIModeEvent : CompositePresentationEvent<CLIModeInfo>
    {

    }

    //Evento utilizado para finalización desde command line
    public class FinCLIModeEvent : CompositePresentationEvent<object>
    {

    }

    //Evento utilizado para indicar que tiene que aplicar los cambios
    //que tiene grecorded a nivel de dataunit
    public class ApplyGroupedDataUnitValueChangesEvent : CompositePresentationEvent<object>
    {

    }

    //Evento utilizado para indicar que tiene que salvarse por completo todos los config files
    //en el formato que procesase
    public class SaveConfigFilesEvent : CompositePresentationEvent<object>
    {

    }


    //Evento utilizado para actualizar la ventana de Comparar configuraciones
    public class ConfCompareEvent : CompositePresentationEvent<InfoSource>
    {

    }

    //Evento utilizado para invocar el módulo IECModelling de arranque
    public class IECModellingEvent : CompositePresentationEvent<object>
    {

    }

    //Evento utilizado para interacturar con Object Configurator
    public class IECObjectConfigEvent : CompositePresentationEvent<InfoSource>
    {

    }

    //Evento utilizado para refrescar la informaciòn de IEC 61850
    public class IECDataRefreshEvent : CompositePresentationEvent<object>
    {

    }

    //Evento utilizado para ejecutar la modalidad de la utilidad
    //al estilo convertidor
    public class TranslateEvent : CompositePresentationEvent<object>
    {

    }

    //Evento utilizado para ejecutar desde CLI la utilidad de wizards de
    //tal modo que si se muestra interfaz grafica sea en modo modal
    public class WizardsEvent : CompositePresentationEvent<object>
    {

    }

}
