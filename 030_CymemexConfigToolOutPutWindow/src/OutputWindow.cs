/*
 * Prism module that puts the output panel into the shell's bottom region. The constructor takes
 * the shared Unity container and resolves the event aggregator and region manager from it.
 * Initialize looks up BottomRegion, registers this module as the IModulePresentation named
 * OutPutWindow, then creates an OutputView, registers it as the IView named OutputView, adds it to
 * the region and activates it. View resolves that same named IView, which Initialize registers.
 */
using System.Collections.Generic;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Cymemex.ConfigTool.OutPutWindow.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure;


namespace Cymemex.ConfigTool.OutPutWindow
{
	/// <summary>
	/// Implementación de la ventana de Salida del ConfigTool
	/// </summary>
	[Module(ModuleName = "OutPutWindow")]
	public class OutputWindow : IModule, IModulePresentation
	{
		private readonly IUnityContainer container;
		private readonly IRegionManager regionManager;
		private readonly IEventAggregator eventAggregator;

		private IRegion outputRegion;

		/// <summary>
		/// Initializes a new instance of the <see cref="OutputWindow"/> class.
		/// </summary>
		public OutputWindow()
		{
			container = UnitySingleton.Container ;
			eventAggregator = container.Resolve<IEventAggregator>() ;
			regionManager = container.Resolve<IRegionManager>() ;
		}
		#region IModule Members

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public void Initialize()
		{
			// Retrieving the Output region.
			try
			{
				outputRegion = regionManager.Regions["BottomRegion"] ;
			}
			catch (KeyNotFoundException e)
			{
				// The region collection reports a missing name as KeyNotFoundException; it is
				// rewrapped with the original kept as the inner exception.
				throw new UserMessageException("BottomRegion region was not found." , e);
			}

			container.RegisterInstance<IModulePresentation>( "OutPutWindow" , this );

			// Creation of the presentation layer.
			var outputView = new OutputView() ;
			container.RegisterInstance<IView>( "OutputView" , outputView );
			outputRegion.Add(outputView , "OutputView") ;
			outputRegion.Activate(outputView) ;
		}
		#endregion


		#region IModulePresentation Members
		public object View { get { return container.Resolve<IView>("OutputView"); } }

		#endregion
	}
}
