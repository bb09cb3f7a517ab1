/*
 * A three-level figure model: a named class holds named groups, and each group holds figures.
 * Figures share stroke brush, stroke width, fill and a Tool type through an abstract base that
 * also requires a Geometry. The rectangle figure rebuilds its geometry each time its width, height
 * or location is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;


namespace Cymemex.Common.ResourceLibrary.SVG
{
  public class ClasesDeElementos
  {
    private string _ClassName;
    private List<GruposDeFiguras> _ListaDeGrupos;

    public List<GruposDeFiguras> ListaDeGrupos => _ListaDeGrupos;
    public string ClassName => _ClassName;

    public ClasesDeElementos(string Name) 
    {
      _ClassName = Name;
      _ListaDeGrupos = new List<GruposDeFiguras>();
    }

    /// <summary>
    /// Linear search with case-sensitive string equality. It returns the first matching index, or
    /// -1 when no group matches.
    /// </summary>
    public int GetGroupIdx(string GroupID)
    {
      int i = 0;
      for (i=0;i<_ListaDeGrupos.Count;i++)
      {
        if (_ListaDeGrupos[i].GroupName == GroupID)
        {
          return i;
        }
      }
      return -1;
    }

  }

  public class GruposDeFiguras
  {
    private string _GroupName;
    private List<AnyFigure> _ListElements;
    /// <summary>
    /// Starts at 0 and is changed only through SetDefaultElement.
    /// </summary>
    private int _IdxDefaultElement;

    public List<AnyFigure> ListElements => _ListElements;
    public string GroupName => _GroupName;

    public GruposDeFiguras(string Name)
    {
      _GroupName = Name;
      _ListElements = new List<AnyFigure>();
    }

    public bool AddElement(AnyFigure elemento)
    {
      // Duplicates and null are added as they are, and the result is always true.
      _ListElements.Add(elemento);
      return true;
    }

    public bool SetDefaultElement(int idxElem)
    {
      // An index at or past Count leaves the default unchanged, and the method still returns true.
      if (idxElem < _ListElements.Count)
      {
        _IdxDefaultElement = idxElem;
      }
      return true;
    }

    public int GetNumElements()
    { 
      return _ListElements.Count;
    }

  }

  public abstract class AnyFigureComponent
  {
    private Brush _GraphStrokeBrush;
    private double _GraphStrokeWidth;
    private Brush _FillColor;
    private Tool _GraphType;

    public abstract Geometry DameGeometry();

    public Brush GraphStrokeBrush { get => _GraphStrokeBrush; set => _GraphStrokeBrush = value; }
    public double GraphStrokeWidth { get => _GraphStrokeWidth; set => _GraphStrokeWidth = value; }
    public Brush FillColor { get => _FillColor; set => _FillColor = value; }
    public Tool GraphType { get => _GraphType; set => _GraphType = value; }

    /// <summary>
    /// Brushes default to transparent and stroke width to 0, so subclasses only need to set what
    /// they change. GraphType keeps the enum default.
    /// </summary>
    public AnyFigureComponent()
    {
      _GraphStrokeBrush = Brushes.Transparent;
      _GraphStrokeWidth = 0;
      _FillColor = Brushes.Transparent;
    }

  }

  public class Comp_Rectangulo : AnyFigureComponent
  {
    private double _Width;
    private double _Height;
    private Point _Location;
    private Size _RoundedBorder;
    /// <summary>
    /// Stays null until Width, Height or Location is assigned, so DameGeometry returns null for a
    /// rectangle that was only constructed.
    /// </summary>
    Geometry m_contorno;

    public double Width 
    { 
      get => _Width; 
      set 
      { 
        _Width = value; 
        RecalculaContorno(); 
      } 
    }

    public  double Height 
    { 
      get => _Height; 
      set 
      { 
        _Height = value; 
        RecalculaContorno();
      } 
    }

    public Point Location 
    { 
      get => _Location; 
      set 
      { 
        _Location = value;
        RecalculaContorno();
      } 
    }

    public Size RoundedBorder { get => _RoundedBorder; set => _RoundedBorder = value; }

    public Comp_Rectangulo(double parStrokeWidth, Brush parStrokeBrush, Brush fill)
    {
      base.GraphType = Tool.Rectangulo;
      // Null brushes keep the transparent defaults set by the base constructor.
      if (parStrokeBrush!=null)
      {
        base.GraphStrokeBrush = parStrokeBrush;
      }
      if (fill != null)
      {
        base.FillColor = fill;
      }
      base.GraphStrokeWidth = parStrokeWidth;
    }

    private void RecalculaContorno()
    {
      // Uses the current values of all three properties. With Location (10,20), Width 30 and
      // Height 40 it covers (10,20) to (40,60). Setting the properties one at a time rebuilds the
      // geometry after each setter.
      m_contorno = new RectangleGeometry(new Rect(Location.X, Location.Y, _Width, _Height));
    }

    public override Geometry DameGeometry()
    {
      return m_contorno;
    }

  }

}
