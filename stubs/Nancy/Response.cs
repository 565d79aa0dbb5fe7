// Stand-in for Nancy's Response (stubs/Nancy): status, content type and a body written to the output stream.
using System;
using System.IO;

namespace Nancy
{
	public class Response
	{
		public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;

		public string ContentType { get; set; }

		public Action<Stream> Contents { get; set; }
	}
}
