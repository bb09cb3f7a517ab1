using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using CIDImporter.ViewModels;
using Cymemex.Common.ResourceLibrary;

namespace CIDImporter.Views
{
	public class MainView : Window, IComponentConnector, IStyleConnector
	{
		private bool _contentLoaded;

		public MainView(MainViewModel mainViewModel)
		{
			base.Owner = GlobalVariables.MainWindow;
			base.DataContext = mainViewModel;
			InitializeComponent();
		}

		private void Cancel_MouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			base.DialogResult = true;
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/CIDImporter;component/views/mainview.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			if (connectionId == 4)
			{
				((Button)target).Click += Button_Click;
			}
			else
			{
				_contentLoaded = true;
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IStyleConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((Grid)target).MouseDown += Cancel_MouseDown;
				break;
			case 2:
				((TextBlock)target).MouseDown += Cancel_MouseDown;
				break;
			case 3:
				((TextBlock)target).MouseDown += Cancel_MouseDown;
				break;
			}
		}
	}
}
