/*
 * Exercises the data stores directly through TestApp.Resolve, without any pages. Songs are saved,
 * updated, looked up and removed. Books and sets are saved and read back with their song order.
 * User settings are stored and looked up by user name.
 */
using System.Threading.Tasks;
using SongTextBook.Contracts;
using SongTextBook.Model;
using Xunit;

namespace SongTextBook.Tests
{
    public class DataStoreTests
    {
        /// <summary>
        /// SaveOrUpdateAsync inserts the new song and gives it an Id above zero. The second call
        /// updates that same row, which is why exactly one song is listed afterwards.
        /// </summary>
        [Fact]
        public async Task SongIsInsertedFirstThenUpdatedAndFoundByIdAndName()
        {
            using var app = new TestApp();
            var songs = app.Resolve<ISongDataStore>();
            var song = new Song { Name = "Amazing Grace", Artist = "John Newton", SongText = "[G]Amazing grace" };

            await songs.SaveOrUpdateAsync(song);
            Assert.True(song.Id > 0);
            song.Artist = "Newton";
            await songs.SaveOrUpdateAsync(song);

            var all = await songs.LoadAllAsync();
            Assert.Single(all);
            Assert.Equal("Newton", (await songs.LoadFromIdAsync(song.Id)).Artist);
            Assert.Equal(song.Id, (await songs.LoadFromNameAsync("Amazing Grace")).Id);
            Assert.Null(await songs.LoadFromIdAsync(song.Id + 1));
            // Name lookup is case-sensitive: the lowercase title finds nothing.
            Assert.Null(await songs.LoadFromNameAsync("amazing grace"));
            // CanSaveAsync refuses a new song whose name is already taken.
            Assert.False(await songs.CanSaveAsync(new Song { Name = "Amazing Grace" }));

            await songs.RemoveAsync(song);
            Assert.Equal(0, await songs.CountAllAsync());
            Assert.False(await songs.ExistsAsync(song));
        }

        /// <summary>
        /// SongsId keeps the order songs were added and is not sorted: 7 then 3 for the book, 3
        /// then 7 for the set. SaveOrUpdateAsync after InsertAsync updates the set in place, so
        /// only one set exists and its old name no longer matches.
        /// </summary>
        [Fact]
        public async Task BookAndSetKeepTheirSongsInOrder()
        {
            using var app = new TestApp();
            var books = app.Resolve<IBookDataStore>();
            var sets = app.Resolve<ISongsSetDataStore>();
            var book = new Book { Name = "Hymns" };
            book.AddSong(new Song { Id = 7 });
            book.AddSong(new Song { Id = 3 });
            await books.SaveOrUpdateAsync(book);
            var set = new SongsSet { Name = "Sunday" };
            set.AddSong(new Song { Id = 3 });
            set.AddSong(new Song { Id = 7 });
            await sets.InsertAsync(set);
            set.Name = "Sunday morning";
            await sets.SaveOrUpdateAsync(set);

            Assert.Equal(new[] { 7, 3 }, (await books.LoadFromNameAsync("Hymns")).SongsId);
            Assert.Equal(new[] { 3, 7 }, (await sets.LoadFromIdAsync(set.Id)).SongsId);
            Assert.Single(await sets.LoadAllAsync());
            Assert.Null(await sets.LoadFromNameAsync("Sunday"));
            Assert.Null(await books.LoadFromIdAsync(book.Id + 10));
        }

        [Fact]
        public async Task SettingsAreFoundByUserName()
        {
            using var app = new TestApp();
            var store = app.Resolve<IUserSettingsDataStore>();
            await store.SaveOrUpdateAsync(new UserSettings { Name = "anna", ChordFontsize = 30 });

            // Settings saved under one user name are not returned for another.
            Assert.Equal(30, (await store.LoadSettingsAsync("anna")).ChordFontsize);
            Assert.Null(await store.LoadSettingsAsync("bert"));
        }
    }
}
