// Stand-in for Nancy's Request (stubs/Nancy): the query, the url-encoded form and the User-Agent of a request.
using System.IO;
using System.Net;
using System.Web;

namespace Nancy
{
	public class Request
	{
		public Request(HttpListenerRequest request)
		{
			Query = new DynamicDictionary(request.QueryString);
			using(var reader = new StreamReader(request.InputStream, request.ContentEncoding))
			{
				Form = new DynamicDictionary(HttpUtility.ParseQueryString(reader.ReadToEnd()));
			}

			Headers = new RequestHeaders { UserAgent = request.UserAgent };
		}

		public DynamicDictionary Query { get; }

		public DynamicDictionary Form { get; }

		public RequestHeaders Headers { get; }
	}
}
