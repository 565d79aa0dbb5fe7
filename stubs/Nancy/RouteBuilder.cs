// Stand-in for Nancy's RouteBuilder (stubs/Nancy): keeps the routes of one method and finds the one a path matches.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

namespace Nancy
{
	public class RouteBuilder
	{
		private readonly Dictionary<string, Func<dynamic, CancellationToken, Task<dynamic>>> routes = new Dictionary<string, Func<dynamic, CancellationToken, Task<dynamic>>>();

		public Func<dynamic, dynamic> this[string path]
		{
			set
			{
				routes[path] = (parameters, ct) => Task.FromResult<dynamic>(value(parameters));
			}
		}

		public Func<dynamic, CancellationToken, Task<dynamic>> this[string path, bool runAsync]
		{
			set
			{
				routes[path] = value;
			}
		}

		/// <summary>
		/// This stub takes the first match in dictionary order, whereas Nancy scores the candidates
		/// and prefers literal segments over {captures}.
		/// </summary>
		internal Func<dynamic, CancellationToken, Task<dynamic>> Match(string[] segments, out NameValueCollection parameters)
		{
			foreach(var route in routes)
			{
				var template = route.Key.Trim('/').Split('/');
				if(template.Length != segments.Length)
					continue;

				parameters = new NameValueCollection();
				var i = 0;
				for(; i < template.Length; i++)
				{
					if(template[i].StartsWith("{"))
						parameters[template[i].Trim('{', '}')] = segments[i];
					else if(!string.Equals(template[i], segments[i], StringComparison.OrdinalIgnoreCase))
						break;
				}

				if(i == template.Length)
					return route.Value;
			}

			parameters = null;
			return null;
		}
	}
}
