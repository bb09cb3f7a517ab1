using System;
using System.Collections.ObjectModel ;
using System.Windows ;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.Interfaces;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;

namespace Cymemex.ConfigTool.OutPutWindow.ViewModels
{
	/// <summary>
	/// Description of tablaErroresVM.
	/// </summary>
	public class TablaErroresVM : ViewModelBase
	{
		bool ModoDeveloper ;
		IUnityContainer container = UnitySingleton.Container ;
	
		/// <summary>
		/// Rows come from the shared ContErrores collection, so every table shows the same list.
		/// </summary>
		public ObservableCollection<CentralConsoleAndErrorManager.privateErrorSet> ListaErrores {
			get { return CentralConsoleAndErrorManager.ContErrores ; }
		}

		public string FontFamilyInUse
		{
			get; set;
		}
		public string FontSizeInUse
		{
			get; set;
		}

		public TablaErroresVM()
		{
			CentralConsoleAndErrorManager.Inicializa() ;
		}
	
		/// <summary>
		/// i is a row index in the error list. This loads the module owning the error's element and
		/// publishes a section change pointing at it.
		/// </summary>
		public void DisparaLinea(int i)
		{
			InfoSource src = new InfoSource() ; // Inicializo el pseudosource que vou a enviar al module seleccionado.
			if (!ModoDeveloper) {
				src.ModuleName = CentralConsoleAndErrorManager.ObtNombreModuloEnLista(i) ; // Envio el source tenga lo que tenga.
				src.VisualType = CentralConsoleAndErrorManager.ObtNombreModuloEnLista(i) ;
				src.SelectedElementDetail = CentralConsoleAndErrorManager.ObtRefIICFElementEnLista(i) ;
			}
			// SelectedElementDetail must be a DataUnit or null.
			DataUnit ou = (DataUnit)src.SelectedElementDetail ;
			if (ou == null) return ; // El detalle vendría null para los erroes de developper... (y supongo que para alguno más)
			DataUnit sel = ou ;
			CentralConsoleAndErrorManager.pseudoInfoSource dardo ;
			// The walk starts from the parent, not the element itself, and returns silently on
			// reaching the root. Example: element, parent A with no entry, grandparent B with one:
			// sel becomes B.
			do {
				sel = sel.Parent ;
				if  (sel == null) return ;
				dardo = CentralConsoleAndErrorManager.ObtPseudoInfoSource(sel.GetType().Name) ;
			} while(dardo == null) ; // busco el info source ascendiendo en el árbol de DataUnits hasta que encuentro uno. esto me da el module y el visualtype
			DataUnit ms = sel ;
			// Only ms climbs further; sel stays as the ancestor found above.
			while (dardo == null || string.IsNullOrEmpty(dardo.Module)) { // si el module no está informado debo dar un paso más adelante.
				ms = ms.Parent ;
				if  (ms == null) return ;
				dardo = CentralConsoleAndErrorManager.ObtPseudoInfoSource( ms.GetType().Name) ;
			}
			src.ModuleName = dardo.Module ;
			src.VisualType = dardo.VisualType ;
			src.SelectedElementDetail = ou ;
			src.SelectedElement = sel ;
			//Esto accede al module que contiene el módulo en el que tengo seleccionado el error. Lo actualiza (si es necesario)
			DisplayModule(src.ModuleName) ;
			container = UnitySingleton.Container ;
			// DisplayModule runs first so the module is loaded before the event is published.
			container.Resolve<IEventAggregator>().GetEvent<ICFSectionViewChangeEvent>().Publish( src ) ;
			TracerScreen.WriteLine("ICFSectionViewChangeEvent,Publish") ;
		}
			
		/// <summary>
		/// Any resolve failure, including an unregistered name, yields default(T).
		/// </summary>
		T TryResolve<T>(string name)
		{
			try {
				return container.Resolve<T>(name);
			} catch {
				return default(T);
			}
		}		
		
		void DisplayModule(string moduleName)
		{
			if (string.IsNullOrEmpty(moduleName))
			{
				throw new ArgumentNullException( "moduleName" , "Illegal module name to load.");
			}

			// Load the respective module.
			try
			{
				var regionManager = container.Resolve<IRegionManager>() ;

				// A module counts as loaded when an IModulePresentation is registered under its
				// name, as OutputWindow does.
				if (TryResolve<IModulePresentation>(moduleName)==null) container.Resolve<IModuleManager>().LoadModule(moduleName);
			}
			catch (Exception em) {
				// Load failures go to the developer error list and are not rethrown, so the event
				// is still published.
				CentralConsoleAndErrorManager.ThrowErrorDeveloper("tablaErroresVM - DisplayModule - Exception : " + em.Message + "\r\n" + em.StackTrace ) ;
			}
		}
	}
}
