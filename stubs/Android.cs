// Stand-in for Unity's JNI bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaProxy) and the
// Java classes behind it: the store SDK's sign-in, billing and ads bridge, and Unity's UnityPlayer.
// Nothing of Android is rebuilt; a Java class is a C# class of the same full name here.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        const BindingFlags Members = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DoNotWrapExceptions;
        protected Type type;
        protected object target;

        public AndroidJavaObject(string className)
        {
            type = Find(className);
            target = Activator.CreateInstance(type);
        }

        protected AndroidJavaObject() { }

        /// <summary>Works only on Android, as in Unity; a missing class throws, as in Java.</summary>
        protected static Type Find(string className)
        {
            if (Application.platform != RuntimePlatform.Android)
                throw new Exception("AndroidJavaObject is only available on Android");
            Type t = typeof(AndroidJavaObject).Assembly.GetType(className);
            if (t == null)
                throw new Exception("java.lang.ClassNotFoundException: " + className);
            return t;
        }

        public void Call(string methodName, params object[] args)
        {
            type.GetMethod(methodName, Members).Invoke(target, Members, null, args, null);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)type.GetMethod(methodName, Members).Invoke(target, Members, null, args, null);
        }

        /// <summary>A static field, handed back as a Java object.</summary>
        public T GetStatic<T>(string fieldName)
        {
            object value = type.GetField(fieldName, Members).GetValue(null);
            return (T)(object)new AndroidJavaObject { type = value.GetType(), target = value };
        }

        public void Set<T>(string fieldName, T value)
        {
            type.GetField(fieldName, Members).SetValue(target, value);
        }
    }

    /// <summary>A Java class: Call reaches its static methods.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
            type = Find(className);
        }
    }

    /// <summary>A C# object that Java sees as an implementation of a Java interface.</summary>
    public class AndroidJavaProxy
    {
        public readonly string javaInterface;

        public AndroidJavaProxy(string javaInterface)
        {
            this.javaInterface = javaInterface;
        }

        public virtual object Invoke(string methodName, object[] args)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
    }
}

namespace com.umbrella.plugin.storebridge
{
    using UnityEngine;

    /// <summary>The store SDK's bridge: answers through the callback's Activate(result, message).</summary>
    public class Bridge
    {
        /// <summary>Purchases answer unpaid (0) unless a test sets this.</summary>
        public static bool AnswerPaid;
        public static string key;
        AndroidJavaProxy paused;

        static void Answer(AndroidJavaProxy callback, int result, string message)
        {
            if (callback != null)
                callback.Invoke("Activate", new object[] { result, message });
        }

        public bool test(AndroidJavaProxy callback)
        {
            Answer(callback, 1, "Plugin responds");
            return true;
        }

        public void login(AndroidJavaProxy callback) { Answer(callback, 1, "Logged in"); }

        public void logout(AndroidJavaProxy callback) { Console.WriteLine("Bridge.logout"); }

        public void doPurchase(string orderID, string productID, string name, string description, int quantity,
            double yuan, string extra, string extra2, AndroidJavaProxy callback)
        {
            Console.WriteLine("Bridge.doPurchase " + orderID + " " + productID + " '" + name + "' '" + description + "' x" + quantity + " " + yuan + " yuan");
            if (AnswerPaid)
                Answer(callback, 1, "Paid");
            else
                Answer(callback, 0, "Not paid");
        }

        /// <summary>The player confirms the store's exit dialog.</summary>
        public void onUserClickedExit(AndroidJavaProxy callback) { Answer(callback, 1, "Exit confirmed"); }

        public void onGamePaused(AndroidJavaProxy callback) { paused = callback; }

        public void onPause()
        {
            Console.WriteLine("Bridge.onPause");
            Answer(paused, 1, "Game paused");
        }

        public void onResume() { Console.WriteLine("Bridge.onResume"); }

        public void onResolutionChange() { Console.WriteLine("Bridge.onResolutionChange"); }

        public void onDestroy() { Console.WriteLine("Bridge.onDestroy"); }
    }

    /// <summary>The ads SDK's bridge; types 1 banner, 2 full screen, 3 splash, 4 reward video.</summary>
    public class AdBridge
    {
        public static HashSet<int> showing = new HashSet<int>();

        public bool isSupportADType(int type) { return type >= 1 && type <= 4; }

        public void showADWithADType(int type)
        {
            Console.WriteLine("AdBridge.showADWithADType " + type);
            showing.Add(type);
        }

        public void hideADWithADType(int type)
        {
            Console.WriteLine("AdBridge.hideADWithADType " + type);
            showing.Remove(type);
        }
    }

    public class UmbrellaActivity
    {
        public bool moveTaskToBack(bool nonRoot)
        {
            Console.WriteLine("UmbrellaActivity.moveTaskToBack " + nonRoot);
            return true;
        }
    }
}

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        public static object currentActivity = new com.umbrella.plugin.storebridge.UmbrellaActivity();
    }
}
