// Plain stand-in for the Vivo SDK's VivoAdAndroid (the vendor exit: logs and quits).
using UnityEngine;

public static class VivoAdAndroid
{
    public static void ExitvivoPay()
    {
        Debug.Log("Vivo exit");
        Application.Quit();
    }
}
