// Stand-in for Nancy.Hosting.Self's NancyHost (stubs/Nancy): serves the NancyModule classes of the loaded
// assemblies on System.Net.HttpListener, each request on a thread-pool thread.
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy.Hosting.Self
{
	public class NancyHost
	{
		private readonly HttpListener listener = new HttpListener();

		private Type[] modules;

		private int answering;

		public NancyHost(HostConfiguration configuration, Uri baseUri)
		{
			listener.Prefixes.Add(baseUri.ToString());
		}

		public void Start()
		{
			modules = AppDomain.CurrentDomain.GetAssemblies()
				.SelectMany(assembly => assembly.GetTypes())
				.Where(type => type.IsSubclassOf(typeof(NancyModule)) && !type.IsAbstract)
				.ToArray();
			listener.Start();
			listener.BeginGetContext(Accept, null);
		}

		public void Stop()
		{
			// Stopping the listener drops the answers still being written, such as that of the request
			// that led to this stop, so they are let finish first.
			SpinWait.SpinUntil(() => answering == 0, 5000);
			listener.Stop();
		}

		private void Accept(IAsyncResult asyncResult)
		{
			HttpListenerContext context;
			try
			{
				context = listener.EndGetContext(asyncResult);
			}
			catch(Exception)
			{
				// The listener was stopped.
				return;
			}

			listener.BeginGetContext(Accept, null);
			_ = Handle(context);
		}

		private async Task Handle(HttpListenerContext context)
		{
			var response = context.Response;
			Interlocked.Increment(ref answering);
			try
			{
				var segments = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
				response.StatusCode = (int)HttpStatusCode.NotFound;
				foreach(var type in modules)
				{
					var module = (NancyModule)Activator.CreateInstance(type);
					var route = (context.Request.HttpMethod == "POST" ? module.Post : module.Get).Match(segments, out var parameters);
					if(route == null)
						continue;

					module.Request = new Request(context.Request);
					object result = await route(new DynamicDictionary(parameters), CancellationToken.None);
					if(result is Response content)
					{
						response.StatusCode = (int)content.StatusCode;
						response.ContentType = content.ContentType;
						content.Contents?.Invoke(response.OutputStream);
					}
					else
					{
						response.StatusCode = (int)(HttpStatusCode)result;
					}

					break;
				}
			}
			catch(Exception)
			{
				response.StatusCode = (int)HttpStatusCode.InternalServerError;
			}
			finally
			{
				response.Close();
				Interlocked.Decrement(ref answering);
			}
		}
	}
}
