/*
 * Backs the modal page for creating or editing one song set. It shows a grouped, searchable list
 * of all songs alongside the set's ordered song list. Navigation may pass an existing set under
 * ParameterKey, which turns on edit mode and loads that set's songs. Tapping a song in the full
 * list appends it once to SetSongs, and the delete command removes a song after confirmation.
 * SaveAsync writes SetSongs in order to the store, and after a successful save the page stays in
 * edit mode, so later saves update the same set.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Prism.Navigation;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using MovableListView;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Resources;
using System.Windows.Input;

namespace SongTextBook.ViewModels
{
    public class SetDetailViewModel : BaseViewModel
    {
        private Song _selectedSongItem;
        private string _setName;
        /// <summary>
        /// True when the page was opened with a set or after a successful save. It skips the limit
        /// and duplicate-name checks in OnSave.
        /// </summary>
        private bool isEditMode = false;
        private string _searchText;
        #region Properties
        public List<Song> AllSongs { get; set; }
        public SongsSet ExistedSet { get; set; }
        public List<Song> KeyGroup { get; set; }
        public ObservableCollection<Grouping<string, Song>> SongsGrouped { get; set; }
        /// <summary>
        /// Ordered songs of the set being edited. OnSave stores them in this order.
        /// </summary>
        public ObservableCollectionEx<Song> SetSongs { get; set; }
        /// <summary>
        /// The getter always returns null, so no row stays highlighted and the same song can be
        /// tapped again. A song not yet in SetSongs is appended with IsSelected set to IsSelectAll.
        /// A song already present is not added again and keeps IsSelected true.
        /// </summary>
        public Song SelectedItemFromAllSongs
        {
            get => null;
            set
            {
                if (value != null)
                {
                    value.IsSelected = true;
                    if (!SetSongs.Contains(value))
                    {
                        value.IsSelected = IsSelectAll;
                        SetSongs.Add(value);
                        RaisePropertyChanged(nameof(SetSongs));
                    }
                    RaisePropertyChanged(nameof(SelectedItemFromAllSongs));
                }
            }
        }
        public string SetName
        {
            get => _setName;
            set
            {
                _setName = value;
                RaisePropertyChanged(nameof(SetName));
            }
        }
        #endregion

        #region Overrides
        public override bool IsModal => true;
        public override bool IsSaveButtonVisible => true;
        public override bool ShowContentInScrollView => false;
        #endregion
        public ICommand DeleteItemCommand { get; set; }
        public bool IsSelectAll { get; set; }
        /// <summary>
        /// Tapping a song in the set list only shows the reorder hint. The song is neither removed
        /// nor moved.
        /// </summary>
        public Song SelectedSongItem
        {
            get => _selectedSongItem;
            set
            {
                _selectedSongItem = value;
                if (_selectedSongItem != null)
                {
                    ShowInfo(ReorderMsgTxt, ToastPosition.Top);
                }
            }
        }
        /// <summary>
        /// Every assignment, including clearing, regroups from AllSongs.
        /// </summary>
        public string SearchText
        {
            get => _searchText;
            set { _searchText = value; FilterSongs(); }
        }

        public SetDetailViewModel(INavigationService navigationService) : base(navigationService)
        {
            TitleText = AppResources.NewSongSet;
            SongsGrouped = new ObservableCollection<Grouping<string, Song>>();
            SetSongs = new ObservableCollectionEx<Song>();
            DeleteItemCommand = new Command(DeleteSong);
        }

        /// <summary>
        /// Returns the result of OnSave. On success it switches to edit mode and shows SavedTxt.
        /// </summary>
        public override async Task<bool> SaveAsync()
        {
            await base.SaveAsync();
            var done = await OnSave();
            if (done)
            {
                isEditMode = true;
                ShowInfo(SavedTxt, ToastPosition.Top);
            }
            return done;
        }
        /// <summary>
        /// A value under ParameterKey that is not a SongsSet becomes null through the as cast,
        /// which keeps the new-set title and leaves edit mode off. Songs are reloaded on every
        /// arrival.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters != null)
            {
                ExistedSet = parameters[ParameterKey] as SongsSet;
                TitleText = ExistedSet?.Name ?? TitleText;
                isEditMode = ExistedSet != null;
            }
            LoadSongs();
        }

        /// <summary>
        /// Key under which SetsViewModel passes the set to edit.
        /// </summary>
        public static string ParameterKey = "currentset";

        /// <summary>
        /// Takes object because the command is untyped, and a null parameter does nothing. Removal
        /// only changes SetSongs; the store is updated on the next save.
        /// </summary>
        private async void DeleteSong(object song)
        {
            if (song != null)
            {
                var confirmed = await UserDialogs.ConfirmAsync("", DeleteWithNameTxt.Replace("#name#", ((Song)song).Name));
                if (!confirmed) { return; }
                SetSongs.Remove((Song)song);
                RaisePropertyChanged(nameof(SetSongs));
            }
        }
        /// <summary>
        /// A name and at least one song are required. The free-version limit and the duplicate-name
        /// check apply only outside edit mode. An existing set is cleared and refilled in SetSongs
        /// order, so the stored order matches the list. Any exception shows an error and returns
        /// false.
        /// </summary>
        private async Task<bool> OnSave()
        {
            try
            {
                if (string.IsNullOrEmpty(SetName) || SetSongs.Count == 0)
                {
                    UserDialogs.Alert(AppResources.NoNameOrSongs);
                    return false;
                }

                var allSets = await SongsSetDataStore.LoadAllAsync();
                if (!isEditMode && AppInfo.IsLittleApp && allSets.Count >= Common.LittleMaxSets)
                {
                    ShowInfo(LittleVersionInfo, ToastPosition.Top);
                    return false;
                }

                if (!isEditMode && allSets.Find(x => x.Name == SetName) != null)
                {
                    UserDialogs.Alert(AppResources.SetExist);
                    return false;
                }
                if (ExistedSet != null)
                {
                    ExistedSet.Name = SetName;
                    //delete all songs in set
                    ExistedSet.RemoveAllSongs();
                    //then set again (update)
                    foreach (var song in SetSongs)
                        ExistedSet.AddSong(song);
                    await SongsSetDataStore.SaveOrUpdateAsync(ExistedSet);
                }
                else
                {
                    var newSet = new SongsSet { Name=SetName};
                    foreach (var song in SetSongs)
                        newSet.AddSong(song);
                    await SongsSetDataStore.InsertAsync(newSet);
                    // The set is stored now, so a further save on this page updates it.
                    ExistedSet = newSet;
                }

                return true;
            }catch(Exception e)
            {
                UserDialogs.Alert(AppResources.Error);
                return false;
            }
        }
        /// <summary>
        /// Clears SetSongs first so repeated arrivals do not duplicate entries. It then loads and
        /// groups all songs. For an existing set, the name comes from the passed object, but the
        /// set is reloaded by Id and its songs are resolved against AllSongs. If the set is no
        /// longer in the store, SetSongs stays empty. Any exception shows a generic error.
        /// </summary>
        private async Task LoadSongs()
        {
            try
            {
                SetSongs.Clear();
                AllSongs = await SongDataStore.LoadAllAsync();
                RefreshGroupList();

                if (ExistedSet != null)
                {
                    SetName = ExistedSet.Name;
                    var result = await SongsSetDataStore.LoadFromIdAsync(ExistedSet.Id);
                    if (result == null) { return; }
                    var songs = result.GetSetSongs(AllSongs);
                    foreach (var item in songs)
                    {
                        SetSongs.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                UserDialogs.Alert(AppResources.Error);
            }
        }
        /// <summary>
        /// Same search as on the song management page: name or artist matches are regrouped and
        /// announced.
        /// </summary>
        private void FilterSongs()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            }
            else
            {
                var filtered = Common.GetFilteredSongsByNameOrArtist(AllSongs, SearchText);
                SongsGrouped = Common.GetObservableGroupedSongs(filtered);
            }
            RaisePropertyChanged(nameof(SongsGrouped));
        }


        /// <summary>
        /// With no songs loaded, the previous SongsGrouped is kept but still announced.
        /// </summary>
        private void RefreshGroupList()
        {
            if (AllSongs?.Count > 0)
            {
                SongsGrouped = Common.GetObservableGroupedSongs(AllSongs);
            }
            RaisePropertyChanged(nameof(SongsGrouped));
        }
    }
}
