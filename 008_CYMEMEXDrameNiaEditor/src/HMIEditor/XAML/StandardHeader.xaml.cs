/*
 * Canvas subclass whose children come from its paired XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;


namespace HMIEditor.XAML
{
	public partial class StandardHeader : Canvas
	{
		public StandardHeader()
		{
			// Without this call the XAML-defined content never loads.
			this.InitializeComponent();
		}
	}
}
