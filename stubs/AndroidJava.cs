// Stand-in for Unity's bridge to Android's Java side (AndroidJavaObject, AndroidJavaClass,
// AndroidJavaRunnable). There is no Java here: every call is recorded in AndroidJavaObject.calls and
// answered by the handler that a test or the host sets in AndroidJavaObject.answers for "class.member",
// else by the type's default (false, 0, null; where an AndroidJavaObject is asked for, a new one whose
// class is named "class.member"). runOnUiThread runs the runnable at once. So billing answers unpaid:
// canMakePayments is false and nothing is bought unless a test's own handler says otherwise. The Java
// side's own messages come back by UnitySendMessageDispatcher.Dispatch, sent by whoever plays it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaCall
	{
		public string className;
		public string method;
		public object[] args;
	}

	public class AndroidJavaObject
	{
		public static List<AndroidJavaCall> calls = new List<AndroidJavaCall>();
		public static Dictionary<string, Func<object[], object>> answers = new Dictionary<string, Func<object[], object>>();

		public string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public void Call(string method, params object[] args) { Answer<object>(method, args); }
		public T Call<T>(string method, params object[] args) { return Answer<T>(method, args); }
		public void CallStatic(string method, params object[] args) { Answer<object>(method, args); }
		public T CallStatic<T>(string method, params object[] args) { return Answer<T>(method, args); }
		public T GetStatic<T>(string field) { return Answer<T>(field, new object[0]); }

		T Answer<T>(string member, object[] args)
		{
			calls.Add(new AndroidJavaCall { className = className, method = member, args = args });
			if (member == "runOnUiThread") ((AndroidJavaRunnable)args[0])();
			Func<object[], object> answer;
			if (answers.TryGetValue(className + "." + member, out answer)) return (T)answer(args);
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + member);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
