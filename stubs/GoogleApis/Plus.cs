// Stand-in for Google's Google.Apis.Plus.v1 package, which NuGet here does not serve: only the types
// and members that GoogleServicesAPI calls, built on Google.Apis as Google's client packages are.
using System.Collections.Generic;
using Google.Apis.Plus.v1.Data;
using Google.Apis.Services;
using Google.Apis.Stubs;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Plus.v1
{
    public class PlusService : BaseClientService
    {
        public PlusService(Initializer initializer)
            : base(initializer)
        {
            People = new PeopleResource(this);
            Moments = new MomentsResource(this);
        }

        public override IList<string> Features { get { return new string[0]; } }

        public override string Name { get { return "plus"; } }

        public override string BaseUri { get { return BaseUriOverride ?? "https://www.googleapis.com/plus/v1/"; } }

        public override string BasePath { get { return "plus/v1/"; } }

        public PeopleResource People { get; private set; }

        public MomentsResource Moments { get; private set; }

        public class Scope
        {
            /// <summary>Know the list of people in your circles, your age range, and language.</summary>
            public const string PlusLogin = "https://www.googleapis.com/auth/plus.login";
        }
    }

    public class PeopleResource
    {
        private readonly IClientService _service;

        public PeopleResource(IClientService service)
        {
            _service = service;
        }

        /// <summary>Gets a person's profile; "me" is the authenticated user.</summary>
        public virtual GetRequest Get(string userId)
        {
            return new GetRequest(_service, userId);
        }

        public class GetRequest : StubServiceRequest<Person>
        {
            public GetRequest(IClientService service, string userId)
                : base(service, "get", "people/{userId}", "GET")
            {
                UserId = userId;
            }

            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; private set; }
        }
    }

    public class MomentsResource
    {
        private readonly IClientService _service;

        public MomentsResource(IClientService service)
        {
            _service = service;
        }

        /// <summary>Records a moment in the given collection of the user.</summary>
        public virtual InsertRequest Insert(Moment body, string userId, InsertRequest.CollectionEnum collection)
        {
            return new InsertRequest(_service, body, userId, collection);
        }

        public class InsertRequest : StubServiceRequest<Moment>
        {
            public InsertRequest(IClientService service, Moment body, string userId, CollectionEnum collection)
                : base(service, "insert", "people/{userId}/moments/{collection}", "POST", body)
            {
                UserId = userId;
                Collection = collection;
            }

            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; private set; }

            [RequestParameter("collection", RequestParameterType.Path)]
            public virtual CollectionEnum Collection { get; private set; }

            public enum CollectionEnum
            {
                [StringValue("vault")]
                Vault
            }
        }
    }
}

namespace Google.Apis.Plus.v1.Data
{
    public class Person
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// The library's Moment also has fields such as result and startDate; a moment here has only
    /// id, type and target.
    /// </summary>
    public class Moment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("target")]
        public ItemScope Target { get; set; }
    }

    public class ItemScope
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
