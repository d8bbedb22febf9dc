/*
 * Wraps an Android Java store and ad bridge for Unity through a component kept as a singleton
 * across scenes. StoreBridgePrivate builds the Java objects once, tracks initialization in static
 * flags and, when lifecycle reports are enabled, forwards pause, quit and resolution changes to
 * Java. StoreBridge adds the public login, payment, ad and exit calls, each gated by Validate,
 * which refuses in the editor or before the Java object exists and reports 0 or -1 to the caller's
 * callback. Java answers through CallbackWrapper proxies whose results are queued under a shared
 * lock and run in the component's Update.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Umbrella
{
    public class StoreBridge : StoreBridgePrivate
    {
        /// <summary>
        /// Initializing and Initialized mirror the static flags kept by InitializeSDK. LoggedIn is
        /// changed only by doLogin and doLogout.
        /// </summary>
        public static bool Initializing { get { return StoreBridgePrivate.InitializingSDK; } }
        public static bool Initialized { get { return StoreBridgePrivate.InitializedSDK; } }
        public static bool LoggedIn { get; private set; }
        public static StoreBridge instance { get; private set; }

        /// <summary>
        /// The order matters. The singleton is found or created, kept across scenes, and the Java
        /// objects are built before login is attempted, because doLogin's Validate fails while jo
        /// is null.
        /// </summary>
        public static void Initialize(CallbackFunction onResult = null)
        {
            if (instance == null)
            {
                Debug.Log("StoreBridge GameObject is initializing");
                //Store any existing instances
                instance = GameObject.FindObjectOfType<StoreBridge>();

                //If none are found, create
                if (instance == null)
                {
                    Debug.Log("Creating StoreBridge GameObject");
                    // Unity runs Awake on the new component before AddComponent returns, which
                    // already assigns instance; this assignment stores the same object.
                    GameObject store_obj = new GameObject("Plugin: StoreBridge SDK");
                    instance = store_obj.AddComponent<StoreBridge>();
                }
            }

            //Ensure it does not get deleted with scene changes
            GameObject.DontDestroyOnLoad(instance.gameObject);

            //Initialize the wrapper for android java
            InitializeSDK(onResult);

            // Login runs after every Initialize call with a callback that only logs. In the
            // editor, Validate reports 0 to that callback and the Java call is skipped.
            doLogin((result, message) => {Debug.Log("Unity login result: " + result + "; '" + message + "'");} );
        }

        /// <summary>
        /// Awake claims the singleton if Initialize has not already done so, so a component placed
        /// in a scene becomes the instance before its own Start.
        /// </summary>
        void Awake()
        {
            if (instance == null)
                instance = this;
        }

        /// <summary>
        /// A second component only logs an error; it is not destroyed, and base.Start still runs
        /// for it, initializing the SDK only if that has not happened yet.
        /// </summary>
        protected override void Start()
        {
            if (instance == null)
                instance = this;
            else if (instance != this)
                Debug.LogError("Duplicate instances of StoreBridge manager");

            base.Start();

            GameObject.DontDestroyOnLoad(instance.gameObject);
        }

        public static void doLogin(CallbackFunction onResult = null)
        {
            // On failure, Validate has already told the caller's callback why, so returning is
            // enough.
            if (!Validate(onResult)) return;

            Debug.Log("StoreBridge: Attempting login from Unity");
            // Send call to java with Unity-side callback wrapper
            jo.Call("login", new CallbackWrapper((result, msg) => {
                if (result > 0)
                {
                    LoggedIn = true;
                    Debug.Log("StoreBridge: Login callback success");
                }
                else
                {
                    // LoggedIn state remains from last initialization
                    Debug.Log("StoreBridge: Login callback failure: " + msg);
                }

                // Results are passed through to Unity side
                if (onResult != null)
                    onResult(result, msg);
            }));
        }

        public static void doLogout()
        {
            if (!Validate()) return;
            // logout gets a single null argument and no callback, so LoggedIn is cleared here
            // without waiting for Java.
            jo.Call("logout", new object[] { null });
            LoggedIn = false;
        }

        public static void doPay(
            string orderID, string productID, double yuan, 
            string name, string description, 
            CallbackFunction onResult = null
        )
        {
            if (!Validate(onResult)) return;

            Debug.Log("StoreBridge.doPay()");
            // Arguments match the Java doPurchase method by position, so their order and types
            // must stay in step with it. The literal 1, the "extra info" text and an empty string
            // are sent with every payment.
            jo.Call("doPurchase", new object[] {
                orderID, productID, name, description, 1, yuan, "extra info", string.Empty,
                new CallbackWrapper(onResult)
            });
        }

        public static void ShowBanner()
        {
            Debug.Log("StoreBridge.ShowBanner()");
            if (!Validate()) return;
            // The ad type is passed to Java as a plain integer. ShowBanner and HideBanner use the
            // same code, and SupportsAd_Banner checks that code.
            jo_ads.Call("showADWithADType", 1);
        }

        public static void HideBanner()
        {
            Debug.Log("StoreBridge.HideBanner()");
            if (!Validate()) return;
            jo_ads.Call("hideADWithADType", 1);
        }

        public static void ShowFullScreenAd()
        {
            Debug.Log("StoreBridge.ShowFullScreenAd()");
            if (!Validate()) return;
            jo_ads.Call("showADWithADType", 2);
        }

        public static void ShowSplashAd()
        {
            Debug.Log("StoreBridge.ShowSplashAd()");
            if (!Validate()) return;
            jo_ads.Call("showADWithADType", 3);
        }

        public static bool SupportsAd_Banner()
        {
            if (!Validate()) return false;
            // Returns false without asking Java in the editor or before initialization, so false
            // can mean either unsupported or unavailable.
            return jo_ads.Call<bool>("isSupportADType", 1);
        }
        
        public static bool SupportsAd_FullScreen()
        {
            if (!Validate()) return false;
            return jo_ads.Call<bool>("isSupportADType", 2);
        }
        
        public static bool SupportsAd_Splash()
        {
            if (!Validate()) return false;
            return jo_ads.Call<bool>("isSupportADType", 3);
        }
        
        public static bool SupportsAd_RewardVideo()
        {
            if (!Validate()) return false;
            return jo_ads.Call<bool>("isSupportADType", 4);
        }

        /// <summary>
        /// Quits the app. On Android, when Android_MoveTaskToBackOnExit is set, the app is moved to the background instead.
        /// </summary>
        public static void CloseAppPolitely()
        {
            // The flag is read from the singleton instance, so instance must already be set by
            // Initialize or a scene component. moveTaskToBack goes through the UnityPlayer class
            // cached by InitializeJava.
            if (Application.platform == RuntimePlatform.Android)
            {
                if (instance.Android_MoveTaskToBackOnExit)
                {
                    UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity").Call<bool>("moveTaskToBack", true);
                }   
                else
                {
                    Application.Quit();
                }
            }
            else
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// This method must be called on receiving a click on the game exit button. 
        /// Simple example: onUserClickedExit((result, msg)=> {Application.Quit(); }) will uncondiotionally close the app.
        /// <para />
        /// Alternative close method: onUserClickedExit();  (Without passing a function). The app will call <see cref="StoreBridge.CloseAppPolitely"/> when the result is 1.
        /// </summary>
        public static void onUserClickedExit(StoreBridgePrivate.CallbackFunction onResult = null)
        {
            // The default callback is substituted only after this check. So in the editor or
            // before initialization, Validate reports to the caller's callback, or to no one when
            // none was passed, and the app is not closed.
            if (!Validate(onResult)) return;

            Debug.Log("StoreBridge.onUserClickedExit()");
            if (onResult == null)
            {
                //When no function callback has been passed, use this as the default callback.
                onResult = (result, msg) =>
                {
                    // Only result 1 closes the app; any other code leaves it running.
                    if (result == 1)
                        StoreBridge.CloseAppPolitely();
                };
            }
            else
            {
                Debug.Log("Because a callback was passed to StoreBridge.onUserClickedExit(), the default behavior which closes the app will not be called { CloseAppPolitely(); }.");
            }
            // The callback, default or the caller's, runs on a later Update, not during this call.
            jo.Call("onUserClickedExit", new CallbackWrapper(onResult));
        }

        /// <summary>
        /// StoreBridge reports back that the App is being paused by shooting the given callback method back at the caller,
        /// with a result code and a message explaining the reason.
        /// Usage: onGamePaused((result, msg)=> { //Do Something with the result });
        /// </summary>
        public static void onGamePaused(CallbackFunction onResult = null)
        {
            if (!Validate(onResult)) return;

            Debug.Log("StoreBridge.onGamePaused()");
            // A null onResult is still wrapped; when Java answers, Execute finds no function and
            // does nothing.
            jo.Call("onGamePaused", new CallbackWrapper(onResult));
        }

    }

    /// <summary>
    /// Holds the static Java handles and flags shared by every StoreBridge call, plus per-component
    /// inspector settings read by the lifecycle methods below.
    /// </summary>
    public class StoreBridgePrivate : MonoBehaviour
    {
        /// <summary>
        /// These handles are shared by all components and set only by InitializeJava. InitializeSDK
        /// clears jo again if building them throws.
        /// </summary>
        protected static AndroidJavaClass UnityPlayer;
        protected static AndroidJavaObject jo;
        protected static AndroidJavaObject jo_ads;

        /// <summary>
        /// InitializingSDK is true only while InitializeJava runs. InitializedSDK is set once the
        /// Java objects exist and is cleared nowhere in these classes.
        /// </summary>
        public static bool InitializingSDK = false, InitializedSDK = false;

        public bool Android_MoveTaskToBackOnExit;
        public bool AutoReinitializeOnScreenchange;
        /// <summary>
        /// Lifecycle reports are off by default; while this is true, pause, resume, quit and
        /// resolution changes are not forwarded to Java.
        /// </summary>
        public bool DisableAllLifeCycleReports = true;

        /// <summary>
        /// True on any platform other than the editor; it does not check that the Java objects
        /// exist.
        /// </summary>
        public static bool Available
        {
            get
            {
                if (Application.isEditor)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// The last resolution seen, first taken in Start and compared on each Update.
        /// </summary>
        Resolution screenres;

        public delegate void CallbackFunction(int result, string message);

        /// <summary>
        /// Builds the Java objects on demand without touching the initialization flags. Unlike
        /// InitializeSDK, an exception from InitializeJava reaches the caller here without jo being
        /// cleared.
        /// </summary>
        public static bool TestPluginResponse(CallbackFunction onSuccess)
        {
            if (jo == null) InitializeJava();
            return jo.Call<bool>("test", new CallbackWrapper(onSuccess));
        }

        private static void InitializeJava()
        {
            // Returns at once when jo exists. InitializeSDK relies on this check, so clearing jo
            // after a failure makes the next call build everything again.
            if (jo != null) return;
            try
            {
                // Each creation failure is logged and rethrown, so construction stops at the first
                // Java class that cannot be created.
                jo = new AndroidJavaObject("com.umbrella.plugin.storebridge.Bridge");
            }
            catch
            {
                Debug.LogError("Failed to initialize StoreBridge SDK java object");
                throw;
            }
            try
            {
                jo_ads = new AndroidJavaObject("com.umbrella.plugin.storebridge.AdBridge");
            }
            catch
            {
                Debug.LogError("Failed to initialize StoreBridge AD SDK java object");
                throw;
            }

            try
            {
                // This object is built only to confirm that the activity class can be created; it
                // is not kept.
                var obj = new AndroidJavaObject("com.umbrella.plugin.storebridge.UmbrellaActivity");
                Debug.Log("com.umbrella.plugin.StoreBridge.UmbrellaActivity exists: " + (obj != null));
            }
            catch
            {
                Debug.LogError("Failed to find com.umbrella.plugin.storebridge.UmbrellaActivity");
                throw;
            }
            // UnityPlayer is set last, so it stays null if any earlier step threw.
            UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        }

        /// <summary>
        /// Builds the Java objects if needed and writes the key field directly on the bridge
        /// object; the initialization flags are left as they are.
        /// </summary>
        public static void setKey(string key)
        {
            InitializeJava();
            jo.Set("key", key);
        }

        protected static void InitializeSDK(CallbackFunction onResult = null)
        {
            // A call that arrives while InitializeJava is running gets -1 and its callback is not
            // pushed onto on_initialize.
            if (InitializingSDK)
            {
                Debug.LogWarning("Concurrent calls to StoreBridgePrivate.InitializeSDK() {harmless}");
                if (onResult != null)
                    onResult(-1, "Already initializing");
                return;
            }

            // Callbacks are pushed before the outcome is known, including calls that then report
            // the already-initialized or editor result.
            if (onResult != null)
            {
                lock (_lock)
                    on_initialize.Push(onResult);
            }

            // After a success, later calls answer 1 at once without touching Java.
            if (InitializedSDK)
            {
                if (onResult != null)
                    onResult(1, "Already initialized");
                return;
            }

            // In the editor no Java object is built, so InitializedSDK stays false and every later
            // Validate reports 0.
            if (Application.isEditor)
            {
                Debug.Log("StoreBridge SDK cannot run in the editor");
                if (onResult != null)
                    onResult(0, "StoreBridge SDK cannot run in the editor");
                return;
            }

            // InitializingSDK is set only around InitializeJava; an exception there clears it and
            // jo, so a later call builds the Java objects again.
            InitializingSDK = true;
            try
            {
                InitializeJava();
            }
            catch
            {
                InitializingSDK = false;
                jo = null;
                throw;
            }

            InitializingSDK = false;
            InitializedSDK = true;

            Debug.Log("Unity StoreBridge SDK wrapper is initializing");
            Debug.Log("StoreBridge java init is no longer called from Unity.");

            // The callbacks in this method run synchronously on the caller's thread, unlike Java
            // results, which go through the Update queue.
            if (onResult != null)
                onResult(1, "Initialize did not fail.");
        }

        /// <summary>
        /// Initializes the SDK when a component starts before any Initialize call has done so or is
        /// still running.
        /// </summary>
        protected virtual void Start()
        {
            if (!StoreBridgePrivate.InitializedSDK
                && !StoreBridgePrivate.InitializingSDK)
                StoreBridgePrivate.InitializeSDK();

            Debug.Log("StoreBridge.DisableAllLifeCycleReports= " + DisableAllLifeCycleReports);
            DontDestroyOnLoad(gameObject);
            
            screenres = Screen.currentResolution;
        }

        /// <summary>
        /// _lock guards callback_queue between the thread Java calls back on and Update; pushes
        /// onto on_initialize also take it.
        /// </summary>
        static object _lock = new object();
        static Queue<CallbackWrapper> callback_queue = new Queue<CallbackWrapper>();

        /// <summary>
        /// Queued callbacks run inside the lock. A callback that makes another StoreBridge call can
        /// take the lock again, because C# locks are reentrant on the same thread.
        /// </summary>
        protected virtual void Update()
        {
            lock (_lock)
            {
                while (callback_queue.Count > 0)
                {
                    var r = callback_queue.Dequeue();
                    r.Execute();
                }
            }

            // screenres is updated on every change even while reports are disabled, so enabling
            // them later does not report an old change.
            if (screenres.width != Screen.currentResolution.width ||
                 screenres.height != Screen.currentResolution.height)
            {
                screenres = Screen.currentResolution;
                if (!DisableAllLifeCycleReports)
                {
                    if (StoreBridgePrivate.InitializedSDK)
                        jo.Call("onResolutionChange");
                }
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            // Call into java if the stores are loaded.
            if (!DisableAllLifeCycleReports)
            {
                if (StoreBridgePrivate.InitializedSDK)
                {
                    // true means the app is going to the background and maps to onPause; false
                    // maps to onResume.
                    if (pauseStatus)
                        jo.Call("onPause");
                    else
                        jo.Call("onResume");
                }
                
            }
        }

        private void OnApplicationQuit()
        {
            if (!DisableAllLifeCycleReports)
            {
                if (StoreBridgePrivate.InitializedSDK)
                    jo.Call("onDestroy");
            }
            
        }

        /// <summary>
        /// Returns true only outside the editor with jo built. Failures report 0 for the editor and
        /// -1 for a missing Java object, and are returned rather than thrown.
        /// </summary>
        protected static bool Validate(CallbackFunction onFailure = null)
        {
            if (Application.isEditor)
            {
                if (onFailure != null)
                    onFailure(0, "StoreBridge SDK cannot run in the editor");

                return false;
            }

            if (jo == null)
            {
                if (onFailure != null)
                    onFailure(-1, "StoreBridge wrapper not initialized");

                return false;
            }

            return true;
        }

        public static Stack<CallbackFunction> on_initialize = new Stack<CallbackFunction>();
        /// <summary>
        /// Implements the Java interface named in the base constructor. Unity routes calls on that
        /// interface to the C# method of the same name, here Activate, on the Java thread making
        /// the call.
        /// </summary>
        public class CallbackWrapper : AndroidJavaProxy
        {
            private CallbackFunction function;
            private int result;
            private string message;
            /// <summary>
            /// When false, results wait for Update instead of running inside the Java callback.
            /// </summary>
            private bool immediate;

            public CallbackWrapper(CallbackFunction function, bool immediate = false)
                : base("com.umbrella.plugin.storebridge.Callback")
            {
                this.function = function;
                this.immediate = immediate;
            }

            /// <summary>
            /// Non-immediate results are queued for Update on a wrapper of their own, so each one
            /// runs; immediate ones run on the calling thread.
            /// </summary>
            void Activate(int result, string message)
            {
                this.result = result;
                this.message = message;

                // The queued copy carries this call's result and message. Its function therefore
                // sees the values from this call even if Java calls the wrapper again before
                // Update runs.
                if (immediate)
                    Execute();
                else
                    lock(_lock)
                        callback_queue.Enqueue(new CallbackWrapper(function) { result = result, message = message });
            }

            public void Execute()
            {
                // A wrapper built with a null function is allowed; its results are dropped here.
                if (function != null)
                    function(result, message);
            }
        }
    }
}
