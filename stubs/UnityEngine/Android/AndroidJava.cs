// Engine stand-in: the Android Java bridge, inert on this desktop platform: objects and classes can be made (the scripts make some on every platform), and every call returns its type's default, but for the maker's download plug-in, handed to its replacement LoadManager.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly LoadManager loader;
		public AndroidJavaObject(string className, params object[] args) { if (className == "com.alsanix.BookLoader.LoadManager") loader = new LoadManager((AndroidJavaObject)args[0], (string)args[1]); }
		public void Call(string methodName, params object[] args) { if (loader != null && methodName == "startTask") loader.startTask((int)args[0], (string)args[1], (string)args[2], (string)args[3], (string)args[4], (string)args[5], (string)args[6]); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return loader != null && methodName == "stopTask" ? (ReturnType)(object)loader.stopTask() : default(ReturnType); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
		public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { return 0; }
		public static int DetachCurrentThread() { return 0; }
	}
}
