// Stand-in for Nancy's DynamicDictionary (stubs/Nancy): route parameters, query and form values by name, ignoring case.
using System.Collections.Specialized;
using System.Dynamic;

namespace Nancy
{
	public class DynamicDictionary : DynamicObject
	{
		private readonly NameValueCollection values;

		public DynamicDictionary(NameValueCollection values)
		{
			this.values = values;
		}

		public string this[string name] => values[name];

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			result = values[binder.Name];
			return true;
		}
	}
}
