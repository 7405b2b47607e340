using System;
using System.Windows.Input;
using Prism.Mvvm;
using Xamarin.Forms;

namespace SongTextBook.ViewModels
{
    /// <summary>
    /// A list row that can be selected and clicked; each hands itself to the given action.
    /// </summary>
    public class ListItemViewModel : BindableBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public ICommand SelectCommand { get; }

        public ICommand ClickCommand { get; }

        public ListItemViewModel(Action<ListItemViewModel> selectItemAction, Action<ListItemViewModel> clickItemAction)
        {
            SelectCommand = new Command(() => selectItemAction?.Invoke(this));
            ClickCommand = new Command(() => clickItemAction?.Invoke(this));
        }
    }
}
