/*
 * Backs the modal list of song sets. It loads all sets from SongsSetDataStore, sorts them by name
 * and copies them into the bound SongsSets collection. Tapping a set or using the open command
 * sends it to SetDetailView under SetDetailViewModel.ParameterKey. Deleting asks for confirmation,
 * removes the set and reloads. The add button prompts for a unique name, stores a new empty set,
 * reloads, and opens that set for editing, subject to the set limit in the limited app.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Essentials;
using Acr.UserDialogs;
using Prism.Navigation;
using System.Collections.ObjectModel;
using SongTextBook.Resources;
using SongTextBook.Model;
using System.Collections.Generic;
using SongTextBook.Views;
using System.Windows.Input;
using SongTextBook.Helpers;
using SongTextBook.Services.Events;

namespace SongTextBook.ViewModels
{
    public class SetsViewModel : BaseViewModel
    {
        #region Properties
        public ICommand OpenItemCommand { get; }
        public ICommand DeleteItemCommand { get; }
        /// <summary>
        /// Computed from SongsSets, so the view only sees a change when all properties are raised,
        /// as LoadSets does.
        /// </summary>
        public bool IsSetListVisible { get => SongsSets.Count > 0; }
        public List<SongsSet> AllSets { get; set; }
        public ObservableCollection<SongsSet> SongsSets { get; set; }
        /// <summary>
        /// The getter always returns null, so tapping opens the set without leaving a highlighted
        /// row.
        /// </summary>
        public SongsSet SelectedItem
        {
            get => null;
            set
            {
                if (value != null)
                {
                    OpenSet(value);
                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }
        public override bool IsModal => true;
        public override bool IsAddNewButtonVisible => true;
        #endregion

        public SetsViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.Setlist;
            SongsSets = new ObservableCollection<SongsSet>();
            OpenItemCommand = new Command<SongsSet>(OpenSet);
            // Wraps the Task-returning delete in an async lambda so the command awaits it.
            DeleteItemCommand = new Command<SongsSet>(async (i) => { await DeleteSongSet(i); });
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            LoadSets();
        }

        private async void OpenSet(SongsSet set)
        {
            var param = new NavigationParameters
            {
                {SetDetailViewModel.ParameterKey,set}
            };
            await NavigateAsync<SetDetailView>(param);
        }

        /// <summary>
        /// Any exception from the confirmation, removal or reload is caught and shown as a generic
        /// error.
        /// </summary>
        private async Task DeleteSongSet(SongsSet songSet)
        {
            try
            {
                var confirmed = await UserDialogs.ConfirmAsync("", DeleteWithNameTxt.Replace("#name#", songSet.Name));
                if (!confirmed) { return; }

                await SongsSetDataStore.RemoveAsync(songSet);
                await LoadSets();
                RaiseAllPropertiesChanged();
            }
            catch (Exception e)
            {
                UserDialogs.Alert(AppResources.Error);
            }
        }

        /// <summary>
        /// SongsSets is cleared before the await, so the list is briefly empty, and a null result
        /// leaves it empty. The sort is ordinal, so "Zeta" comes before "alpha" because uppercase
        /// letters sort first.
        /// </summary>
        private async Task LoadSets()
        {
            SongsSets.Clear();
            AllSets = await SongsSetDataStore.LoadAllAsync();

            if (AllSets == null) { return; }

            AllSets.Sort((x, y) => string.Compare(x.Name, y.Name, StringComparison.Ordinal));
            foreach (var item in AllSets)
            {
                SongsSets.Add(item);
            }
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Reads AllSets before prompting, so it relies on LoadSets having filled it. After the
        /// insert, the list is reloaded and the new set is found by its name, which the check above
        /// keeps unique, so SetDetailView receives the set as loaded from the store.
        /// </summary>
        public override async void AddNewAsync()
        {
            base.AddNewAsync();
            if(AppInfo.IsLittleApp && AllSets.Count>=Common.LittleMaxSets)
            {
                ShowInfo(LittleVersionInfo, ToastPosition.Top);
                return;
            }
            var result = await UserDialogs.PromptAsync(AddNewSetTxt, string.Empty,cancelText:AppResources.Cancel);
            if (result.Ok && !string.IsNullOrEmpty(result.Value))
            {
                if (!AllSets.Exists(b => b.Name == result.Value))
                {
                    var newSongSet = new SongsSet { Name = result.Value };
                    await SongsSetDataStore.InsertAsync(newSongSet);
                    await LoadSets();
                    var set = AllSets.Find(x => x.Name == result.Value);
                    var param = new NavigationParameters
                            {
                                {SetDetailViewModel.ParameterKey,set}
                            };
                    await NavigateAsync<SetDetailView>(param);
                }
                else
                {
                    ShowInfo(SetExistTxt, ToastPosition.Top);
                }
                RaiseAllPropertiesChanged();
            }
        }
    }
}
