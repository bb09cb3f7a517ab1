using System;
using System.ComponentModel;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cymemex.Common.ResourceLibrary;

namespace Cymemex.ConfigTool.OutPutWindow.Views
{
	/// <summary>
	/// Description for OutputView.
	/// </summary>
	public partial class OutputView : ViewControl, IView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OutputView"/> class.
		/// </summary>
		public OutputView()
		{
			// On XAML load.
			InitializeComponent();
			
			// The developer error tab is visible only while ShowDeveloperOutput in the dynamic
			// options is true, through the bool-to-visibility converter.
			bd.Mode = BindingMode.OneWay;
			bd.Converter = new bool2VisibilityConverter();
			bd.Source = ApplicationOptionsManager.Options.DinOpts;
			this.tabErrorDev.SetBinding(VisibilityProperty, bd) ;			
		}
		/// <summary>
		/// Static, so all OutputView instances share this one Binding object.
		/// </summary>
		static System.Windows.Data.Binding bd = new System.Windows.Data.Binding("ShowDeveloperOutput")  ;
		
		
		
	}
}
