/*
 * A small text-entry window owned by the main window. Every constructor chains to the
 * parameterless one, which hooks the key handler and focuses the box, then sets text, position,
 * maximum length or title. Enter or the close click set DialogResult to true, and Escape sets it
 * to false.
 */
namespace CYMEMEX.DrameNia.Editor { public partial class TextEditor : System.Windows.Window {

    public TextEditor() { InitializeComponent();
      Owner = System.Windows.Application.Current.MainWindow;
      LBL_TEXT.KeyDown += LBL_TEXT_KeyDown; LBL_TEXT.Focus(); }
      public TextEditor( string text) : this() { LBL_TEXT.Text = text; }
      public TextEditor( System.Windows.Point position, int maxLength) : this() {
          Left = position.X; Top = position.Y; LBL_TEXT.MaxLength = maxLength; }
   /// <summary>
   /// The chain runs this() first, then position and length, then the text.
   /// </summary>
   public TextEditor( string text, System.Windows.Point position, int maxLength) : this( position, maxLength) { LBL_TEXT.Text = text; }
   public TextEditor( string text, System.Windows.Point position, int maxLength, string title) : this( text, position, maxLength) { TITLE_TEXT_EDITOR.Text = title; }
    /// <summary>
    /// An empty entry returns the placeholder "TEXT", so IsTextEmpty is what tells a real empty
    /// entry apart.
    /// </summary>
    public string GetText() { if( string.IsNullOrEmpty( LBL_TEXT.Text)) return "TEXT"; else return LBL_TEXT.Text; }
    public bool IsTextEmpty() { if( string.IsNullOrEmpty( LBL_TEXT.Text)) return true; else return false; }

    #region Handlers  
    private void LBL_TEXT_KeyDown( object sender, System.Windows.Input.KeyEventArgs e) {
      if( e.Key == System.Windows.Input.Key.Escape) DialogResult = false;
      else if( e.Key == System.Windows.Input.Key.Return) DialogResult = true;
    }
    private void CloseWindow( object sender, System.Windows.Input.MouseButtonEventArgs e) { DialogResult = true; }
    private void MoveWindowMgr( object sender, System.Windows.Input.MouseButtonEventArgs e) { this.DragMove();}
    #endregion
} }
