// Plain stand-in for UnityEngine.Application; the host sets the device's values and watches QuitRequested.
namespace UnityEngine
{
    public static class Application
    {
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static bool isEditor { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Set by Quit; the frame loop stops when it is set.</summary>
        public static bool QuitRequested { get; set; }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            QuitRequested = true;
        }

        /// <summary>Host: back to an online Android device that has not quit.</summary>
        public static void ResetHost()
        {
            platform = RuntimePlatform.Android;
            isEditor = false;
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            QuitRequested = false;
        }
    }
}
