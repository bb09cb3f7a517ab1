/*
 * Extends a TabControl so that, once CreateScrollTab has added a tab holding back and next icons,
 * only as many page tabs as fit the control's width are shown at a time. Adapt2Size works out how
 * many tabs fit and places a cursor on the first visible one. CheckBackNext clamps that cursor,
 * enables or disables the icons and collapses every tab outside the window, skipping index 0. The
 * icon click handlers and the VisibleCursor setter move the cursor and rerun CheckBackNext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;

using Cymemex.Common.ResourceLibrary;

namespace CYMEMEX.DrameNia.Editor
{
  public class ExtendedTabControl : TabControl
  {
    ImagenConBorde _imgBack;
    ImagenConBorde _imgNext;

    bool _flgExtensionEnabled = false;
    TabItem _ScrollTbitem = null;
    /// <summary>
    /// Index in Items of the first visible page tab.
    /// </summary>
    int _visibilityCursor = 0;
    int _nVisibleTabs = 0;

    public PagesContainer homePagesContainer;
    /// <summary>
    /// Setting the cursor reapplies clamping, icon state and tab visibility at once.
    /// </summary>
    public int VisibleCursor
    {
      get { return _visibilityCursor; }
      set { _visibilityCursor = value; CheckBackNext(); }
    }
    public bool HasScroll
    {
      get { return _flgExtensionEnabled; }
    }
    public TabPage SelectedPage
    {
      get
      {
        if (this.SelectedItem == null)
          return null;
        else
          return (this.SelectedItem as TabItem).Tag as TabPage;
      }
    }
    /// <summary>
    /// Lowest page-tab index: 1 once the scroll tab exists, else 0.
    /// </summary>
    public int minVal { get { if (_flgExtensionEnabled) return 1; else return 0; } }

    public ExtendedTabControl()
    {
      homePagesContainer = null;
    }
    public ExtendedTabControl(PagesContainer parentPagesContainer) : this()
    {
      homePagesContainer = parentPagesContainer;
    }
    public void CreateScrollTab()
    {
      _ScrollTbitem = new TabItem();
      _ScrollTbitem.Width = 34;
      _ScrollTbitem.Height = 20;

      Canvas headerCanvas = new Canvas();
      headerCanvas.Width = 80;
      headerCanvas.Height = 14;
      headerCanvas.Background = Brushes.Transparent;
      AddBackIcon(headerCanvas);
      AddNextIcon(headerCanvas);
      _ScrollTbitem.Header = headerCanvas;
      _ScrollTbitem.Content = null;

      // Added collapsed; Adapt2Size shows it only when the page tabs overflow.
      this.Items.Add(_ScrollTbitem);
      _ScrollTbitem.Visibility = Visibility.Collapsed;
      _flgExtensionEnabled = true;
    }
    public void CheckSize()
    {
      // Does nothing until CreateScrollTab has run, since Adapt2Size uses the scroll tab.
      if (!_flgExtensionEnabled) return;
      Adapt2Size(this.ActualWidth);
    }
    public void Adapt2Size(double currentSize)
    {
      // Reserves 40 for the scroll tab and gives each page tab 100, so a width of 540 yields 5;
      // the result is never below 1.
      _nVisibleTabs = (int)((currentSize - 40) / 100);
      if (_nVisibleTabs < 1)
        _nVisibleTabs = 1;

      if (this.Items.Count - 1 > _nVisibleTabs)
      {
        // Example: 8 items (scroll tab plus 7 pages) with 5 that fit give cursor 3, showing items
        // 3 to 7, the last five.
        _visibilityCursor = this.Items.Count - _nVisibleTabs;
        _ScrollTbitem.Visibility = Visibility.Visible;
      }
      else
      {
        _visibilityCursor = 1;
        _ScrollTbitem.Visibility = Visibility.Collapsed;
      }

      CheckBackNext();
    }
    void CheckBackNext()
    {
      if (_visibilityCursor > 1)
        EnableBack();
      else
      {
        _visibilityCursor = 1;
        DisableBack();
      }

      // With 8 items and 5 that fit, any cursor above 2 becomes 3 and next is disabled, since
      // items 3 to 7 already reach the end of the list.
      if (_visibilityCursor > this.Items.Count - 1 - _nVisibleTabs)
      {
        _visibilityCursor = this.Items.Count - _nVisibleTabs;
        DisableNext();
      }
      else
        EnableNext();

      // Shows items from the cursor up to, but not including, cursor plus the visible count; all
      // others collapse.
      for (int ii = 1; ii < this.Items.Count; ii++)
      {
        if (ii >= _visibilityCursor && ii < _visibilityCursor + _nVisibleTabs)
          (this.Items[ii] as TabItem).Visibility = Visibility.Visible;
        else
          (this.Items[ii] as TabItem).Visibility = Visibility.Collapsed;
      }
    }
    
    void AddBackIcon(Canvas headerCanvas)
    {
      _imgBack = new ImagenConBorde("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/BackSmall.png");
      _imgBack.SetClickFunc(this.cbBackButton);
      headerCanvas.Children.Add(_imgBack.Figure);
      Canvas.SetTop(_imgBack.Figure, 0);
      Canvas.SetLeft(_imgBack.Figure, -11);
    }
    void AddNextIcon(Canvas headerCanvas)
    {
      _imgNext = new ImagenConBorde("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/NextSmall.png");
      _imgNext.SetClickFunc(this.cbNextButton);
      headerCanvas.Children.Add(_imgNext.Figure);
      Canvas.SetTop(_imgNext.Figure, 0);
      Canvas.SetLeft(_imgNext.Figure, 3);
    }
    void cbNextButton(object sender, MouseButtonEventArgs e)
    {
      // The increment may overshoot; CheckBackNext then pulls the cursor back to the last full
      // window.
      if (_visibilityCursor <= this.Items.Count - _nVisibleTabs)
          _visibilityCursor++;
      CheckBackNext();
    }
    void cbBackButton(object sender, MouseButtonEventArgs e)
    {
      if (_visibilityCursor > 1)  // Cursor mínimo
        _visibilityCursor--;
      CheckBackNext();
    }
    void EnableBack()
    {
      _imgBack.Enable();
    }
    void EnableNext()
    {
      _imgNext.Enable();
    }
    void DisableBack()
    {
      _imgBack.Disable();
    }
    void DisableNext()
    {
      _imgNext.Disable();
    }
    public void Clear()
    {
      // Only resets the fields, so HasScroll and CheckSize treat the scroll tab as absent; Items
      // is left unchanged.
      _ScrollTbitem = null;
      _flgExtensionEnabled = false;
    }
  }
}
