// Stand-in for Unity's Android Java bridge, on a device where no installed app answers an intent.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		public readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		public T Call<T>(string method, params object[] args)
		{
			return Answer<T>(method);
		}

		public void Dispose()
		{
		}

		// Objects are named after what was asked, strings are the name itself, and bools answer
		// as an empty list would (only isEmpty is true).
		protected static T Answer<T>(string name)
		{
			if (typeof(T) == typeof(AndroidJavaObject))
				return (T)(object)new AndroidJavaObject(name);
			if (typeof(T) == typeof(string))
				return (T)(object)name;
			if (typeof(T) == typeof(bool))
				return (T)(object)(name == "isEmpty");
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string field)
		{
			return Answer<T>(field);
		}

		public T CallStatic<T>(string method, params object[] args)
		{
			return Answer<T>(method);
		}
	}
}
