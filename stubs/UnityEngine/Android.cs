// Stand-in for the Unity engine's Java bridge (AndroidJavaObject, AndroidJNI): this player is not Android: a Java object has no Java peer, calls and value fields through it throw, raw JNI calls do nothing.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		protected AndroidJavaObject()
		{
		}

		public void Call(string methodName, params object[] args)
		{
			throw new NotSupportedException("No Java VM");
		}

		public T Call<T>(string methodName, params object[] args)
		{
			throw new NotSupportedException("No Java VM");
		}

		// a Java object field gives another object with no peer; a value would need the Java VM
		public T GetStatic<T>(string fieldName)
		{
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T)))
			{
				return (T)(object)new AndroidJavaObject();
			}
			throw new NotSupportedException("No Java VM");
		}

		public IntPtr GetRawClass()
		{
			return IntPtr.Zero;
		}

		public IntPtr GetRawObject()
		{
			return IntPtr.Zero;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
		}
	}

	public struct jvalue
	{
		public IntPtr l;
		public float f;
		public long j;
	}

	public static class AndroidJNI
	{
		public static IntPtr NewStringUTF(string bytes)
		{
			return IntPtr.Zero;
		}

		public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
		{
		}
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
		{
			return IntPtr.Zero;
		}
	}
}
