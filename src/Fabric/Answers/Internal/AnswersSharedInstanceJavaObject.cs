/*
 * Wraps the Java Answers singleton through Unity's Android bridge: the constructor fetches it once
 * via getInstance, and Log calls the named Java method with the event's Java object.
 */
using UnityEngine;

namespace Fabric.Answers.Internal
{
	class AnswersSharedInstanceJavaObject
	{
		private AndroidJavaObject javaObject;

		public AnswersSharedInstanceJavaObject()
		{
			var javaClass = new AndroidJavaClass("com.crashlytics.android.answers.Answers");
			javaObject = javaClass.CallStatic<AndroidJavaObject>("getInstance");
		}

		public void Log(string methodName, AnswersEventInstanceJavaObject eventInstance)
		{
			javaObject.Call(methodName, eventInstance.javaObject);
		}
	}
}
