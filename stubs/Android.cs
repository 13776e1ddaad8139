// A stand-in for the game's Android activity and its channel's ad SDK, reached as in Unity through
// AndroidJavaClass and AndroidJavaObject. Neither Android nor an ad network runs here: the activity
// prints each call, keeps the ad slots that it is given, and answers each show as an ad SDK does,
// by name to the object "SDKManager" on the next frame (Unity's UnitySendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : IDisposable
    {
        internal static AndroidJavaObject activity = new AndroidJavaObject("activity");
        readonly string className;
        // Slot key to the method that registered it.
        readonly Dictionary<string, string> slots = new Dictionary<string, string>();
        string text;

        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        // UnityPlayer.currentActivity, or Toast.LENGTH_SHORT, which is 0 on Android.
        public T GetStatic<T>(string fieldName)
        {
            return (T)(fieldName == "currentActivity" ? activity : (object)0);
        }

        // Toast.makeText(context, text, duration).
        public T CallStatic<T>(string methodName, params object[] args)
        {
            return (T)(object)new AndroidJavaObject(className) { text = "" + args[1] };
        }

        public void Call(string methodName, params object[] args)
        {
            if (className == "android.widget.Toast")
            {
                Console.WriteLine("toast: " + text);
                return;
            }
            if (methodName == "runOnUiThread")
            {
                ((AndroidJavaRunnable)args[0])();
                return;
            }
            Console.WriteLine("activity." + methodName + "(" + string.Join(", ", args) + ")");
            if (methodName.StartsWith("init"))
            {
                slots["" + args[2]] = methodName;
            }
            else if (methodName.StartsWith("show"))
            {
                string key = args.Length > 0 ? "" + args[0] : "";
                if (!slots.ContainsKey(key))
                {
                    Answer("onAdFailed", key);
                    return;
                }
                Answer("onAdShow", key);
                if (methodName == "showFullVideo" || methodName == "showRewardVideo")
                {
                    Answer("onAdComplete", key);
                    Answer("onAdClose", key);
                }
            }
            else if (methodName == "onQuitGame")
            {
                Application.Quit();
            }
        }

        static void Answer(string methodName, string key)
        {
            EngineHost.nextFrame.Add(() => GameObject.Find("SDKManager")?.SendMessage(methodName, key));
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
