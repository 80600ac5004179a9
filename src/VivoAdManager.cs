/*
 * Keeps one VivoAdManager alive across scene loads and exposes fourteen public handlers, each of
 * which logs its JSON argument string under its own number. A private helper can parse such a
 * string into a string array of at least a given length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoPubInternal.ThirdParty.MiniJSON;
using UnityEngine;

public class VivoAdManager : MonoBehaviour
{
    public static VivoAdManager Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Keeps the GameObject through scene changes so that Instance stays valid.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // Removes only this duplicate component and leaves the first Instance in place.
            Destroy(this);
        }
    }

    void OnDestroy()
    {
        // Clears the static reference only when the registered instance is destroyed, so a
        // discarded duplicate cannot null it.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// Parses argsJson as a JSON array and pads it with empty strings up to min entries; ["a"] with
    /// min 3 yields {"a", "", ""}.
    /// </summary>
    private string[] DecodeArgs(string argsJson, int min)
    {
        var missingData = false;
        var values = Json.Deserialize(argsJson) as List<object>;
        if (values == null)
        {
            Debug.LogError("Invalid JSON data: " + argsJson);
            values = new List<object>();
            // This flag suppresses the second error, because the invalid JSON has already been
            // logged.
            missingData = true;
        }

        if (values.Count < min)
        {
            if (!missingData)
            {
                Debug.LogError("Missing one or more values: " + argsJson + " (expected " + min + ")");
            }
            while (values.Count < min)
            {
                values.Add(string.Empty);
            }
        }

        // Each element is converted with ToString, so numbers come back as text.
        return values.Select(v => v.ToString()).ToArray();
    }

    /// <param name="argsJson">Arguments json.</param>
    public void EmitVAdClickedEvent(string argsJson)
    {
        // Logs the raw string without parsing it; the numeric prefix, 1 through 14 across the
        // handlers, tells which event arrived.
        Debug.Log("1."+argsJson);
    }

    public void EmitVAdFailedEvent(string argsJson)
    {
        Debug.Log("2."+argsJson);
    }

    public void EmitVAdReadyEvent(string argsJson)
    {
        Debug.Log("3."+argsJson);
    }

    public void EmitVInterstitialClickedEvent(string argsJson)
    {
        Debug.Log("4."+argsJson);
    }

    public void EmitVInterstitialCloseEvent(string argsJson)
    {
        Debug.Log("5."+argsJson);
    }

    public void EmitVInterstitialFailedEvent(string argsJson)
    {
        Debug.Log("6."+argsJson);
    }

    public void EmitVInterstitialReadyEvent(string argsJson)
    {
        Debug.Log("7."+argsJson);
    }

    public void EmitVInterstitialShownEvent(string argsJson)
    {
        Debug.Log("8."+argsJson);
    }

    public void EmitVideoAdLoadEvent(string argsJson)
    {
        Debug.Log("9."+argsJson);
    }

    public void EmitVideoCompletionEvent(string argsJson)
    {
        Debug.Log("10."+argsJson);
    }

    public void EmitVideoCloseEvent(string argsJson)
    {
        Debug.Log("11."+argsJson);
    }

    public void EmitVideoFailedEvent(string argsJson)
    {
        Debug.Log("12."+argsJson);
    }

    public void EmitVideoFailedToPlayEvent(string argsJson)
    {
        Debug.Log("13."+argsJson);
    }

    public void EmitVideoCloseAfterCompleteEvent(string argsJson)
    {
        Debug.Log("14."+argsJson);
    }
}
