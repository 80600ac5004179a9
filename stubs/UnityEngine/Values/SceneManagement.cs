// Plain stand-in for UnityEngine.SceneManagement; scenes are not loaded here, so the namespace holds an empty SceneManager.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}
