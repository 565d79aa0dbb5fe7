/*
 * A response that copies a byte array or stream into the output and then disposes it, so it writes
 * once; a null content type becomes octet-stream.
 */
using Nancy;
using System.IO;

namespace RalmeNex.Services
{
	public class ByteArrayResponse : Response
	{
		public ByteArrayResponse(byte[] body, string contentType) : this(new MemoryStream(body), contentType)
		{
		}

		public ByteArrayResponse(Stream body, string contentType)
		{
			ContentType = contentType ?? "application/octet-stream";
			Contents = stream =>
			{
				using(body)
				{
					body.CopyTo(stream);
				}
			};
		}
	}
}
