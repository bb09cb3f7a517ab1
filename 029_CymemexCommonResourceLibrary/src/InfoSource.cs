using System.Windows.Markup;

namespace Cymemex.Common.ResourceLibrary
{
	/// <summary>
	/// Info que deben recibir los eventos que interactuan con la interfaz de la aplicación:
	/// ICFSectionViewChangeEvent
	/// </summary>
	public class InfoSource
	{
		/// <summary>
		/// Defaults are IsModal true, IsGroupedData and ShowMenuButtonsIfDialog false, and three
		/// strings empty. ViewRegion, ModuleName and VisualType stay null.
		/// </summary>
		public InfoSource()
		{
			WindowTitle = "";
			CallerModuleName = "";
			WindowType = "";
			IsModal = true;
			IsGroupedData = false;
		}

		public string ViewRegion {get; set; }
		public string ModuleName { get; set; }
		public string VisualType { get; set; }
		public bool IsModal { get; set; }
		public string WindowType { get; set; }
		public bool ShowMenuButtonsIfDialog { get; set; }
		public object SelectedElement	{ get; set; }
		public object SelectedElementDetail { get; set; }
		public string WindowTitle { get; set; }
		public string CallerModuleName	{ get; set; }
		public object ReturnValue	{ get; set; }
		public bool IsGroupedData { get; set; }
	}
}
