// ReSharper disable All
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Holds game tuning values as static fields that other code reads, and fills them from PlayerPrefs
/// when the component starts. Start clears ValueTaken, then InitializeFirebase logs, sets
/// isFirebaseInitialized and calls SetValues, which overwrites each static with its stored value or
/// a default. DisplayData runs the same reload on demand. The fields are static, so every instance
/// and reader shares one copy, and anything read before Start runs sees the field initializers
/// instead.
/// </summary>
public class FirebaseController : MonoBehaviour
{
    public static int LevelFailedPoint = 3;
    public static int LevelSucceededPoint = 3;
    public static bool FinishLevelWhenLast = true;
    public static bool DynamicThemeOn = false;
    public static int BonusModeFrequency = 2;
    public static int BonusLevelGoldPerActor = 10;
    public static bool BonusLevelOn = true;
    public static int AIStartValue = 10;
    public static int StageCountInLevel = 2;
    public static int FunStageFrequency = 30;
    public static float GlobalSpeedMultiplier = 1f;
    public static bool SeasonRewardedStatus = false;
    public static float AiPowerCoefficient = 0f;
    public static float DefaultAiMistakeRate = 0.1f;
    public static float MinAiMistakeRate = 0.2f;
    public static int MaxAiPower = 90;
    public static float MathpowerOfAiPower = 2;
    public static bool UseFormerAiSystem = false;
    
    
    public static string LevelInfo;
    public static bool StartFromRandomLevels;
    public static string ExcludedLevelIds;
    public static string LevelList;
    public static string LevelWinPoints = "3,10000";
    
    /// <summary>
    /// InitializeFirebase sets this to true before SetValues runs, so it is already true while the
    /// values load.
    /// </summary>
    protected bool isFirebaseInitialized;
    
    /// <summary>
    /// This has no initializer, so it reads 0 until SetValues runs; after that it takes the stored
    /// value, or 30 when none is stored.
    /// </summary>
    public static int InterstitialCooldown;
    /// <summary>
    /// Start resets this to false, and no other method here changes it.
    /// </summary>
    public static bool ValueTaken;

    // Start is called before the first frame update
    void Start()
    {
        ValueTaken = false;
        InitializeFirebase();
    }

    private void InitializeFirebase()
    {
        Debug.Log(@"RemoteConfig configured and ready!");
        isFirebaseInitialized = true;
        SetValues();
    }

    

    private void SetValues()
    {
        Debug.Log("Set values triggered");
        // Flags are stored as ints, and only 1 counts as true. With no stored key,
        // FinishLevelWhenLast gets the default 1, so it becomes true, while StartFromRandomLevels
        // gets 0 and becomes false.
        FinishLevelWhenLast = PlayerPrefs.GetInt("FinishLevelWhenLast", 1) == 1;
        // Some keys differ from the field names. LevelSucceededPoint reads "AiIncreaseValue",
        // LevelFailedPoint reads "AiDecreaseValue", and LevelInfo reads "LevelInfoNew", so any
        // rename must keep the stored keys.
        LevelSucceededPoint = PlayerPrefs.GetInt("AiIncreaseValue", 3);
        LevelFailedPoint = PlayerPrefs.GetInt("AiDecreaseValue", 3);
        LevelInfo = PlayerPrefs.GetString("LevelInfoNew", "");
        StartFromRandomLevels = PlayerPrefs.GetInt("StartFromRandomLevels", 0) == 1;
        ExcludedLevelIds = PlayerPrefs.GetString("ExcludedLevelIds", "");
        LevelList = PlayerPrefs.GetString("LevelList", "");
        LevelWinPoints = PlayerPrefs.GetString("LevelWinPoints", "3, 10000");
        DynamicThemeOn = PlayerPrefs.GetInt("DynamicThemeOn", 0) == 1;
        BonusModeFrequency = PlayerPrefs.GetInt("BonusModeFrequency", 2);
        BonusLevelGoldPerActor = PlayerPrefs.GetInt("BonusLevelGoldPerActor", 10);
        BonusLevelOn = PlayerPrefs.GetInt("BonusLevelOn", 1) == 1;
        AIStartValue = PlayerPrefs.GetInt("AiStartValue", 10);
        StageCountInLevel = PlayerPrefs.GetInt("StageCountInLevel", 2);
        FunStageFrequency = PlayerPrefs.GetInt("FunStageFrequency", 30);
        GlobalSpeedMultiplier = PlayerPrefs.GetFloat("GlobalSpeedMultiplier", 1f);
        SeasonRewardedStatus = PlayerPrefs.GetInt("SeasonRewardedStatus", 0) == 1;
        InterstitialCooldown = PlayerPrefs.GetInt("InterstitialCooldown", 30);
        DefaultAiMistakeRate = PlayerPrefs.GetFloat("DefaultAiMistakeRate", 0.1f);
        MinAiMistakeRate = PlayerPrefs.GetFloat("MinAiMistakeRate", 0.2f);
        AiPowerCoefficient = PlayerPrefs.GetFloat("AiPowerCoefficient", 0f);
        MathpowerOfAiPower = PlayerPrefs.GetFloat("MathpowerOfAiPower", 2f);
        UseFormerAiSystem = PlayerPrefs.GetInt("UseFormerAiSystem", 0) == 1;
        MaxAiPower = PlayerPrefs.GetInt("MaxAiPower", 90);
        Debug.Log("SeasonRewardedStatus: " + SeasonRewardedStatus);
        Debug.Log("Min ai: " + MinAiMistakeRate);
    }
    

    public void DisplayData()
    {
        // This reloads every static from PlayerPrefs instead of printing them, so values saved
        // after Start take effect here.
        SetValues();
    }

    public void DisplayAllKeys()
    {
        Debug.Log("Current Keys:");
    }

    public Task FetchDataAsync()
    {
        Debug.Log("Fetching data...");
        return null;
    }

    private void FetchComplete(Task fetchTask)
    {
        Debug.Log("fetch completed!!!!!!!!!");
    }
}
