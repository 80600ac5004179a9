/*
 * Each frame, pressing Escape, Home or Menu calls VivoAdAndroid.ExitvivoPay and logs the press.
 */
using UnityEngine;

public class AppExit : MonoBehaviour {

    bool isPause = false;
    bool isFocus = false;
    void OnEnable() {
    }
    // Update is called once per frame
    void Update () {

        if (Input.GetKeyDown (KeyCode.Escape) || Input.GetKeyDown (KeyCode.Home) || Input.GetKeyDown (KeyCode.Menu)) {
            
            VivoAdAndroid.ExitvivoPay ();

            Debug.Log ("KeyCode.Escape事件");
        }
    }

    void OnApplicationPause () {
        // The first pause sets isPause, the next focus then sets isFocus, and the focus after that
        // clears both flags.
        if (isPause == true) {
            isFocus = true;
        }

        isPause = true;
    }

    void OnApplicationQuit () {
    }

    void OnDestroy () {
    }

    void OnApplicationFocus () {
        if (isFocus == true) {
            isPause = false;
            isFocus = false;
        }
        if (isPause == true) {
            isFocus = true;
        }
    }
}
