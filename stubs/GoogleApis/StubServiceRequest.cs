// Stand-in for Google's Google.Apis.YouTube.v3 and Google.Apis.Plus.v1 packages, which NuGet here does
// not serve: the request base that both services' requests share. Google.Apis does the HTTP and JSON.
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Stubs
{
    /// <summary>
    /// A REST method of a Google API: its name, path, HTTP verb and body, with every [RequestParameter]
    /// property registered as a parameter of the request.
    /// </summary>
    public abstract class StubServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        private readonly string _methodName;
        private readonly string _restPath;
        private readonly string _httpMethod;
        private readonly object _body;

        protected StubServiceRequest(IClientService service, string methodName, string restPath, string httpMethod, object body = null)
            : base(service)
        {
            _methodName = methodName;
            _restPath = restPath;
            _httpMethod = httpMethod;
            _body = body;
            InitParameters();
        }

        public override string MethodName { get { return _methodName; } }

        public override string RestPath { get { return _restPath; } }

        public override string HttpMethod { get { return _httpMethod; } }

        protected override object GetBody()
        {
            return _body;
        }

        protected override void InitParameters()
        {
            base.InitParameters();
            foreach (var property in GetType().GetProperties())
            {
                RequestParameterAttribute attribute = Utilities.GetCustomAttribute<RequestParameterAttribute>(property);
                if (attribute == null)
                    continue;
                bool inPath = attribute.Type == RequestParameterType.Path;
                RequestParameters.Add(attribute.Name, new Parameter { Name = attribute.Name, IsRequired = inPath, ParameterType = inPath ? "path" : "query" });
            }
        }
    }
}
