/*
 * Read-only TextBox with two dependency properties. The change callback for Zato copies the new
 * string into the public Dato field, and the callback for Borde writes the new brush to
 * BorderBrush. The CLR wrappers bypass the property system and read or write those members
 * directly, so only values set through bindings, styles or SetValue run the callbacks.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Cymemex.ConfigTool.OutPutWindow.Views
{
	/// <summary>
	/// Read-only text box hidden in each error cell; it carries the row's AlternationIndex in
	/// Dato.
	/// </summary>
	public class miLabel : TextBox
	{
		/// <summary>
		/// Starts as "0" even though the registered default of Zato is empty, because a default
		/// value fires no change callback.
		/// </summary>
		public String Dato = "0" ;
		public static readonly DependencyProperty Dat  = DependencyProperty.Register("Zato", typeof( String ), typeof(miLabel), new PropertyMetadata(String.Empty,
			CambioZato)) ;
		public static readonly DependencyProperty DatBorder  = DependencyProperty.Register("Borde", typeof( Brush ), typeof(miLabel), new PropertyMetadata(Brushes.Black,
			CambioBorde)) ;
		public miLabel()
		{
			this.IsReadOnly = true ;
		}

		public String Zato {
			get { return Dato ; }
			set { Dato = value ; }
		}
		
		public Brush Borde {
			get { return this.BorderBrush ; }
			set { this.BorderBrush = value ; }
		}
	

		public static void CambioZato(DependencyObject Obj, DependencyPropertyChangedEventArgs e)
		{
			miLabel L = (miLabel)Obj ;
			L.Dato = (String)e.NewValue ;
		}
		public static void CambioBorde(DependencyObject Obj, DependencyPropertyChangedEventArgs e)
		{
			miLabel L = (miLabel)Obj ;
			L.BorderBrush = (Brush)e.NewValue ;
		}
		
	}
}
