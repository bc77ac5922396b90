// Stand-in for the engine's Java bridge (UnityEngine.AndroidJava*), written for this project: a shown toast prints "Toast: <text>", the utilities' destroy quits, other calls return defaults.
namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject
	{
		readonly string className;
		readonly object[] args;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			this.args = args;
		}

		public void Call(string methodName, params object[] args)
		{
			if (methodName == "runOnUiThread")
				((AndroidJavaRunnable)args[0])();
			else if (methodName == "show" && className == "android.widget.Toast")
			{
				foreach (object a in this.args)
				{
					AndroidJavaObject s = a as AndroidJavaObject;
					if (s != null && s.className == "java.lang.String") HostSettings.Print("Toast: " + s.args[0]);
				}
			}
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return Result<T>(className, args);
		}

		public T GetStatic<T>(string fieldName)
		{
			return Result<T>(className, new object[0]);
		}

		public void CallStatic(string methodName, params object[] args)
		{
			if (methodName == "destroy") Application.Quit();
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			return Result<T>(className, args);
		}

		// an object result keeps the arguments it was made from (a toast keeps its text)
		static T Result<T>(string className, object[] args)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className, args);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
