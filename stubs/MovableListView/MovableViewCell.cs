// Stand-in for MovableListView: the reorderable cell and the collection a drag moves items in.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MovableListView
{
    public class MovableViewCell : ViewCell { }

    /// <summary>A drag ends in Move(oldIndex, newIndex) on this collection.</summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T> { }
}
