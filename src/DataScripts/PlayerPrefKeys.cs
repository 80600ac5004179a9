/*
 * Names the keys used to store player progress, currency and store choices. The two methods build
 * one key per store item type by adding the enum value to a fixed prefix, for example
 * PurchasedStoreItems_ followed by the type name.
 */
namespace DataScripts
{
    public struct PlayerPrefKeys
    {
        public static string PurchasedStoreItems(GameUI.StoreItemType itemType) =>
            $"PurchasedStoreItems_{itemType}";

        public static string StoreItemInUse(GameUI.StoreItemType itemType) =>
            $"StoreItemInUse_{itemType}";

        public const string CurrentSeason = "CurrentSeason";
        public const string CurrentStage = "CurrentStage";
        /// <summary>
        /// The key text differs from the constant's name. Changing the string would stop earlier
        /// stored values from being found.
        /// </summary>
        public const string LastPlayedBonusLevelSeason = "LastPlayedBonusLevel";
        public const string Nickname = "Nickname";
        public const string AiPower = "AiPower";
        public const string GoldCount = "GoldCount";
        public const string CompletedLevels = "CompletedLevels";
        public const string AiStartValueTaken = "AiStartValueTaken";
    }
}
