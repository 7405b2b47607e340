/*
 * Holds a signed-in user's identity fields and a token string, with no behavior of its own.
 */
namespace SongTextBook.Model
{
    public class MsLogedUser
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string UserPrincipalName { get; set; }
        public string Token { get; set; }
    }
}
