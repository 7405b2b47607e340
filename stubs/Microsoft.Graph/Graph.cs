// Stand-in for Microsoft.Graph 4: the request builders the app calls; each request is a real
// HTTP GET to the client's base address, authenticated by the client's provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public class Option
    {
        public Option(string name, string value) { Name = name; Value = value; }
        public string Name { get; }
        public string Value { get; }
    }

    public class QueryOption : Option
    {
        public QueryOption(string name, string value) : base(name, value) { }
    }

    public class ItemReference
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
    }

    public class Folder
    {
        public int? ChildCount { get; set; }
    }

    public class DriveItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public long? Size { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public Folder Folder { get; set; }
        public ItemReference ParentReference { get; set; }
    }

    public interface IDriveItemChildrenCollectionPage : IList<DriveItem> { }

    class DriveItemChildrenCollectionPage : List<DriveItem>, IDriveItemChildrenCollectionPage { }

    public class GraphServiceClient
    {
        static readonly HttpClient Http = new HttpClient();

        public GraphServiceClient(IAuthenticationProvider authenticationProvider) : this("https://graph.microsoft.com/v1.0", authenticationProvider) { }

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public UserRequestBuilder Me => new UserRequestBuilder(this, BaseUrl + "/me");

        internal async Task<HttpResponseMessage> GetAsync(string url)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            await AuthenticationProvider.AuthenticateRequestAsync(request);
            var response = await Http.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new ServiceException($"{(int)response.StatusCode} {response.ReasonPhrase}: {url}");
            return response;
        }
    }

    public class ServiceException : Exception
    {
        public ServiceException(string message) : base(message) { }
    }

    public abstract class RequestBuilder
    {
        protected RequestBuilder(GraphServiceClient client, string url) { Client = client; Url = url; }
        internal GraphServiceClient Client { get; }
        internal string Url { get; }
    }

    public class UserRequestBuilder : RequestBuilder
    {
        internal UserRequestBuilder(GraphServiceClient client, string url) : base(client, url) { }
        public DriveRequestBuilder Drive => new DriveRequestBuilder(Client, Url + "/drive");
    }

    public class DriveRequestBuilder : RequestBuilder
    {
        internal DriveRequestBuilder(GraphServiceClient client, string url) : base(client, url) { }
        public DriveItemRequestBuilder Root => new DriveItemRequestBuilder(Client, Url + "/root");
        public DriveItemsCollectionRequestBuilder Items => new DriveItemsCollectionRequestBuilder(Client, Url + "/items");
    }

    public class DriveItemsCollectionRequestBuilder : RequestBuilder
    {
        internal DriveItemsCollectionRequestBuilder(GraphServiceClient client, string url) : base(client, url) { }
        public DriveItemRequestBuilder this[string id] => new DriveItemRequestBuilder(Client, Url + "/" + Uri.EscapeDataString(id));
    }

    public class DriveItemRequestBuilder : RequestBuilder
    {
        internal DriveItemRequestBuilder(GraphServiceClient client, string url) : base(client, url) { }
        public DriveItemChildrenCollectionRequestBuilder Children => new DriveItemChildrenCollectionRequestBuilder(Client, Url + "/children");
        public DriveItemContentRequestBuilder Content => new DriveItemContentRequestBuilder(Client, Url + "/content");

        public DriveItemRequest Request() => new DriveItemRequest(Client, Url);
    }

    public class DriveItemRequest : RequestBuilder
    {
        internal DriveItemRequest(GraphServiceClient client, string url) : base(client, url) { }

        public async Task<DriveItem> GetAsync()
        {
            var response = await Client.GetAsync(Url);
            return JsonConvert.DeserializeObject<DriveItem>(await response.Content.ReadAsStringAsync());
        }
    }

    public class DriveItemChildrenCollectionRequestBuilder : RequestBuilder
    {
        internal DriveItemChildrenCollectionRequestBuilder(GraphServiceClient client, string url) : base(client, url) { }

        public DriveItemChildrenCollectionRequest Request(IEnumerable<Option> options = null)
        {
            var query = string.Join("&", (options ?? Enumerable.Empty<Option>()).Select(o => Uri.EscapeDataString(o.Name) + "=" + Uri.EscapeDataString(o.Value)));
            return new DriveItemChildrenCollectionRequest(Client, query.Length == 0 ? Url : Url + "?" + query);
        }
    }

    public class DriveItemChildrenCollectionRequest : RequestBuilder
    {
        internal DriveItemChildrenCollectionRequest(GraphServiceClient client, string url) : base(client, url) { }

        class Page
        {
            [JsonProperty("value")]
            public List<DriveItem> Value { get; set; }
        }

        public async Task<IDriveItemChildrenCollectionPage> GetAsync()
        {
            // Only the "value" list of this one response is kept and any next-page link is
            // dropped, whereas the real page offers NextPageRequest for further pages. A body
            // without "value" gives an empty page.
            var response = await Client.GetAsync(Url);
            var page = JsonConvert.DeserializeObject<Page>(await response.Content.ReadAsStringAsync());
            var result = new DriveItemChildrenCollectionPage();
            result.AddRange(page?.Value ?? new List<DriveItem>());
            return result;
        }
    }

    public class DriveItemContentRequestBuilder : RequestBuilder
    {
        internal DriveItemContentRequestBuilder(GraphServiceClient client, string url) : base(client, url) { }

        public DriveItemContentRequest Request() => new DriveItemContentRequest(Client, Url);
    }

    public class DriveItemContentRequest : RequestBuilder
    {
        internal DriveItemContentRequest(GraphServiceClient client, string url) : base(client, url) { }

        public async Task<Stream> GetAsync()
        {
            var response = await Client.GetAsync(Url);
            // The whole body is read into memory before the stream is returned.
            return new MemoryStream(await response.Content.ReadAsByteArrayAsync());
        }
    }
}
