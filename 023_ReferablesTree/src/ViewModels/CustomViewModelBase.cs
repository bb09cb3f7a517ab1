/*
 * Wraps each DataUnit of the configuration in a tree node view model and mirrors the model tree as
 * it changes. The constructor builds child nodes recursively for every non-Attrib unit and
 * subscribes to the model's child collection and property changes; UnLoad detaches those handlers
 * for a node and all its descendants. A node is Visible when its unit is referable or when any
 * child is visible, and each child addition or removal recomputes this from the changed node up to
 * the root. Children are ordered by DescComparer: the view's sort is applied on first expansion,
 * and insertions keep the collection in order directly.
 */
using ReferablesTree.Commands;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.Infrastructure.Threading;
using Cymemex.Common.Infrastructure.Wpf.Controls;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.ReferenceChecker;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.Infrastructure.ViewModel;

namespace ReferablesTree.ViewModels
{
  public class CustomViewModelBase : ViewModelBase, MultiSelectTreeView.ISelectable
  {
    private bool _visible;
    private bool _isExpanded;
    private bool _isSelected;
    /// <summary>
    /// This flag is cleared from outside when descriptors change, so the next expansion applies the
    /// sort again.
    /// </summary>
    public bool IsSorted;

    private readonly DataUnit _model;
    private readonly CustomViewModelBase _parent;
    private readonly AsyncObservableCollection<CustomViewModelBase> _children;
    private DelegateCommand _selectElementCommand;
    private bool _isVisibleChecked = true;

    /// <summary>
    /// A single stateless comparer is shared by all nodes.
    /// </summary>
    static DescComparer descComparer = new DescComparer();


    public CustomViewModelBase(DataUnit dataUnit, CustomViewModelBase parent)
    {
      _model = dataUnit;
      // Attrib units are leaves and get no child collection, so Children stays null and
      // IsAnyChildVisible returns false for them.
      if (!(dataUnit is Attrib))
      {
        // Child nodes are fully built before SetVisibility runs below, so this node sees the
        // children's final Visible values.
        _children = new AsyncObservableCollection<CustomViewModelBase>(dataUnit.getAllChildren.Select(child => new CustomViewModelBase(child, this)));
        dataUnit.getAllChildren.CollectionChanged += ChildrenCollectionChanged;
      }
      _parent = parent;
      SetVisibility();
      dataUnit.PropertyChanged += ModelPropertyChanged;
    }

    public bool IsExpanded
    {
      get => _isExpanded;
      set
      {
        if (value != _isExpanded)
        {
          _isExpanded = value;
          // Sorting waits for the first expansion, so collapsed subtrees are never sorted.
          if (_isExpanded && !IsSorted)
          {
            SetSorting();
          }
          OnPropertyChanged(nameof(IsExpanded));
        }
      }
    }

    public bool IsSelected
    {
      get => _isSelected;
      set
      {
        if (value != _isSelected)
        {
          _isSelected = value;
          OnPropertyChanged(nameof(IsSelected));
        }
      }
    }

    public bool IsVisibleChecked
    {
      get => _isVisibleChecked;
      set
      {
        _isVisibleChecked = value;
        OnPropertyChanged("IsVisible");
      }
    }
     /// <summary>
     /// "True" or "False" in any case, with surrounding whitespace; a unit without the attribute
     /// (the configuration's root, for one) or with other text is not referable.
     /// </summary>
     public bool Referable => Boolean.TryParse(_model.Referable, out bool referable) && referable;

    public bool Visible
    {
      get { return _visible; }
      set
      {
        // The setter notifies on every call, whether or not the value changed.
        _visible = value;
        OnPropertyChanged(nameof(Visible));
        OnPropertyChanged(nameof(IsAnyChildVisible));
      }
    }
    public bool IsAnyChildVisible
    {
      get
      {
        if (_children != null)
        {
          // This reads each child's stored Visible value without recomputing it, so children must
          // have run SetVisibility first.
          return _children.Any(child => child.Visible);
        }
        return false;
      }
    }

    public DataUnit Model => _model;

    public CustomViewModelBase Parent => _parent;

    public AsyncObservableCollection<CustomViewModelBase> Children => _children;

    public string ItemDescriptor => _model.Desc ?? _model.Id;

    public void SetVisibility()
    {
      // Example: a non-referable folder with one referable leaf. The leaf is Visible, so
      // IsAnyChildVisible is true and the folder is Visible too.
      Visible = Referable || IsAnyChildVisible;
    }

    public void SetSorting()
    {
      if (_children != null)
      {
        ((ListCollectionView)CollectionViewSource.GetDefaultView(_children)).CustomSort = descComparer;
        IsSorted = true;
      }
    }

    public IList<DataUnit> GetAllVisibleChildrenModel()
    {
      // The flattened descendants are filtered by their own Visible flag, and their models are
      // returned as a new list.
      return this.Children.GetChildren(n => n.Children)
                    .Where(subchild => subchild.Visible)
                    .Select(child => child.Model)
                    .ToList<DataUnit>();
    }

    private void ChildrenCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (DataUnit child in e.NewItems)
          {
            // InsertSorted keeps descriptor order even if the view's sort has not been applied
            // yet.
            _children.InsertSorted(new CustomViewModelBase(child, this), descComparer);
          }
          break;
        case NotifyCollectionChangedAction.Remove:
          foreach (DataUnit item in e.OldItems)
          {
            // Nodes are matched by model reference; SingleOrDefault throws if two nodes wrap the
            // same unit.
            var child = _children.SingleOrDefault(ch => ch.Model == item);
            if (child != null)
            {
              _children.Remove(child);
              // UnLoad detaches the removed subtree's handlers, so its models no longer call back
              // into these nodes.
              child.UnLoad();
            }
          }
          break;
        // Replace, Move and Reset leave the child list unchanged.
        default:
          break;
      }
      // The walk goes up to the root because each ancestor's visibility depends on its children.
      // For example, removing the last referable leaf hides its parent and every ancestor with no
      // other visible child.
      var node = this;
      while (node != null)
      {
        node.SetVisibility();
        node = node.Parent;
      }
    }

    private void ModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // A new description moves this node's sort position, so it is removed and reinserted. The
      // root has no parent and is not repositioned.
      if (args.PropertyName.Equals("Desc") && Parent != null)
      {
        Parent.Children.Remove(this);
        Parent.Children.InsertSorted(this, descComparer);
      }
    }

    internal void UnLoad()
    {
      this.Model.PropertyChanged -= ModelPropertyChanged;
      if (this.Model.getAllChildren != null)
      {
        this.Model.getAllChildren.CollectionChanged -= ChildrenCollectionChanged;
      }
      if (this.Children != null)
      {
        this.Children.ForEach(ch => ch.UnLoad());
      }
    }

    public ICommand SelectElementCommand
    {
      get
      {
        if (_selectElementCommand == null)
        {
          // The command is created once and cached; executing it toggles IsSelected.
          _selectElementCommand = new DelegateCommand(() => IsSelected = !IsSelected);
        }
        return _selectElementCommand;
      }
    }

    public ICommand GetWhereIsReferenced
    {
      get
      {
        // The reference lookup runs on every read of this property, and its result is captured
        // then; the command is enabled only if that lookup found information.
        UsedRefsInfo ri = DataSource.referenceChecker.CheckWhereUsedAsReference(this.Model, true);
        bool canExecute = ri.HasInfo;
        return new DelegateCommand(
          () => DataSource.referenceChecker.ShowWhereUsedAsReference(ri),
          () => canExecute, true);
      }
    }

    public ICommand GetWhereChildreAreReferenced
    {
      get
      {
        // This works like GetWhereIsReferenced, but over the models of the visible descendants.
        UsedRefsInfo ri = DataSource.referenceChecker.CheckWhereUsedAsReference(GetAllVisibleChildrenModel(), true);
        bool canExecute = ri.HasInfo;
        return new DelegateCommand(
          () => DataSource.referenceChecker.ShowWhereUsedAsReference(ri),
          () => canExecute, true);
      }
    }
  }
}
