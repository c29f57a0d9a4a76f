using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MimeNex.ComponentModel
{
  /// <summary>
  /// Provides binding support for tables with sortable columns.
  /// </summary>
  /// <typeparam name="T">The item type for the collection</typeparam>
  /// <seealso href="http://stackoverflow.com/a/9974394"/>
  public class SortableBindingList<T> : BindingList<T>
  {
    /// <summary>
    /// Holds the most recent comparer if the collection is sorted. 
    /// </summary>
    PropertyComparer<T> sortComparer;

    /// <summary>
    /// Holds the current sort direction.
    /// </summary>
    ListSortDirection sortDirection;

    /// <summary>
    /// Initializes a new instance of the <see cref="SortableBindingList&lt;T&gt;"/> class.
    /// </summary>
    /// <overloads>
    /// Initializes a new instance of the <see cref="SortableBindingList&lt;T&gt;"/> class.
    /// </overloads>
    public SortableBindingList()
    {
      this.sortComparer = null;
      this.sortDirection = ListSortDirection.Ascending;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SortableBindingList&lt;T&gt;"/> class.
    /// </summary>
    /// <param name="list"></param>
    public SortableBindingList(IList<T> list)
      : base(list)
    {
      this.sortComparer = null;
      this.sortDirection = ListSortDirection.Ascending;
    }

    /// <summary>
    /// Gets a value indicating whether the list supports searching.
    /// </summary>
    protected override bool SupportsSearchingCore => true;

    /// <summary>
    /// Gets a value indicating whether the list supports sorting.
    /// </summary>
    protected override bool SupportsSortingCore => true;

    /// <summary>
    /// Gets the property descriptor that is used for sorting the list if the list is sorted;
    /// otherwise, returns null
    /// </summary>
    protected override PropertyDescriptor SortPropertyCore
    {
      get
      {
        // A null comparer is the single marker of an unsorted list, and IsSortedCore reads the
        // same field.
        if (this.sortComparer == null)
          return null;
        return this.sortComparer.PropertyDescriptor;
      }
    }

    /// <summary>
    /// Gets the direction of the sort.
    /// </summary>
    protected override ListSortDirection SortDirectionCore { get => this.sortDirection; }

    /// <summary>
    /// Gets a value indicating whether the list is sorted.
    /// </summary>
    protected override bool IsSortedCore => (this.sortComparer != null);

    /// <summary>
    /// Searches for the index of the item that has the specified property descriptor
    /// with the specified value.
    /// </summary>
    /// <param name="prop">The <see cref="PropertyDescriptor"/> to search for the value.</param>
    /// <param name="key">The value of the property parameter to search for.</param>
    /// <returns>The zero-based index of the item that matches the property
    /// descriptor and contains the specified value.</returns>
    protected override int FindCore(PropertyDescriptor prop, object key)
    {
      var equalityComparer = new PropertyEqualityComparer<T>(prop);

      // A linear scan returns the first match, so with duplicate values the lowest index wins; -1
      // means nothing matched, and an empty list always returns -1.
      for (int i = 0; i < this.Count; i++)
      {
        if (equalityComparer.EqualsProperty(this[i], key))
        {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// Sorts the items by the specified property and direction.
    /// </summary>
    /// <param name="prop"></param>
    /// <param name="direction"></param>
    protected override void ApplySortCore(PropertyDescriptor prop, ListSortDirection direction)
    {
      this.sortComparer = new PropertyComparer<T>(prop, direction == ListSortDirection.Descending);
      this.sortDirection = direction;
      // Sorting a copy keeps the comparer from seeing a list that is changing under it.
      List<T> itemList = new List<T>(this);
      itemList.Sort(sortComparer);

      // Refilling through InsertItem is safe because sortComparer is already set and the items
      // arrive in order, so each binary search puts the item at the end.
      this.ClearItems();
      foreach (var item in itemList)
      {
        this.InsertItem(this.Count, item);
      }

      // A single Reset tells bound grids to reload everything, in place of one notification per
      // reinserted item.
      this.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
    }

    /// <summary>
    /// Removes any sort applied using <see cref="ApplySortCore"/>.
    /// </summary>
    protected override void RemoveSortCore()
    {
      // Only the comparer is cleared; the items keep their current order and later inserts go to
      // the index the caller asks for.
      this.sortComparer = null;
    }

    /// <summary>
    /// Inserts an item to the <see cref="Collection&lt;T&gt;"/> at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
    /// <param name="item">The object to insert.</param>
    protected override void InsertItem(int index, T item)
    {
      if (sortComparer != null)
      {
        var itemList = new List<T>(this);
        // While sorted, the caller's index is ignored and the item goes where the comparer places
        // it, keeping the list ordered. An index of -3 becomes 2 here.
        index = itemList.BinarySearch(item, sortComparer);
        if (index < 0)
        {
          index = ~index;
        }
      }

      base.InsertItem(index, item);
    }

    /// <summary>
    /// Raises the <see cref="BindingList&lt;T&gt;.ListChanged" /> event.
    /// </summary>
    /// <param name="e">The <see cref="ListChangedEventArgs"/> instance containing the event data.</param>
    protected override void OnListChanged(ListChangedEventArgs e)
    {
      base.OnListChanged(e);
      if ((e.ListChangedType == ListChangedType.ItemChanged) && (this.sortComparer != null))
      {
        // Only a change to the sort column can break the order; edits to other properties leave
        // the item where it is.
        if ((e.PropertyDescriptor != null) && ((e.PropertyDescriptor).Equals(this.sortComparer.PropertyDescriptor)))
        {
          // We need to resort
          var item = base[e.NewIndex];
          // Remove and insert the modified item directly on the inner list,
          // so that no additional change notifications are raised.

          //manually remove it
          Items.RemoveAt(e.NewIndex);

          // manually calculate sortIndex              
          List<T> itemList = new List<T>(this);
          // The list still holds every other item in sorted order, so the binary search finds
          // where the moved item now belongs; a complement (~index) is the insertion point when no
          // equal item exists.
          int index = itemList.BinarySearch(item, sortComparer);
          if (index < 0)
            index = ~index;

          // manual insert
          Items.Insert(index, item);

          // raise the move event
          var xEventArgs = new ListChangedEventArgs(ListChangedType.ItemMoved, index, e.NewIndex);
          // Re-entering OnListChanged with ItemMoved is not caught by the ItemChanged branch, so
          // this raises only one extra notification.
          OnListChanged(xEventArgs);
        }
      }
    }
  }
}
