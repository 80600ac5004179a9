using System.Collections.Generic;
using DataScripts;
using GameUI;
using UnityEngine;

/// <summary>
/// Sells shirts, dances and characters for gold and keeps which one of each type is in use.
/// </summary>
public class StoreManager : MonoBehaviour
{
    public static StoreManager Instance { get; private set; }

    public List<StoreItemScript> items = new List<StoreItemScript>();

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        foreach (StoreItemScript item in items)
        {
            item.UpdateUi();
        }
    }

    /// <summary>
    /// A default item counts as purchased; others are saved as a comma list of ids per type.
    /// </summary>
    public static bool IsItemPurchased(StoreItemScript item)
    {
        return item.defaultItem || PurchasedIds(item.itemType).Contains(item.itemId);
    }

    /// <summary>
    /// The saved id, else the id of the type's default item, else 0.
    /// </summary>
    public static int ItemIdInUse(StoreItemType type)
    {
        StoreItemScript defaultItem = Instance ? Instance.items.Find(i => i.itemType == type && i.defaultItem) : null;
        return PlayerPrefs.GetInt(PlayerPrefKeys.StoreItemInUse(type), defaultItem ? defaultItem.itemId : 0);
    }

    private static List<int> PurchasedIds(StoreItemType type)
    {
        var ids = new List<int>();
        foreach (string id in PlayerPrefs.GetString(PlayerPrefKeys.PurchasedStoreItems(type), "").Split(','))
        {
            if (int.TryParse(id, out int value))
            {
                ids.Add(value);
            }
        }

        return ids;
    }

    private StoreItemScript ItemInUse(StoreItemType type)
    {
        int id = ItemIdInUse(type);
        return items.Find(i => i.itemType == type && i.itemId == id);
    }

    public Texture ShirtInUse()
    {
        StoreItemScript shirt = ItemInUse(StoreItemType.Shirt);
        return shirt ? shirt.shirtTexture : null;
    }

    /// <summary>
    /// A purchased item is put in use; an unpurchased one is bought when the gold covers its price.
    /// </summary>
    public void OnItemClicked(StoreItemScript item)
    {
        bool purchased = IsItemPurchased(item);
        if (purchased)
        {
            PlayerPrefs.SetInt(PlayerPrefKeys.StoreItemInUse(item.itemType), item.itemId);
        }
        else if (GameManager.Instance.GoldCount >= item.price)
        {
            GameManager.Instance.GoldCount -= item.price;
            List<int> ids = PurchasedIds(item.itemType);
            ids.Add(item.itemId);
            PlayerPrefs.SetString(PlayerPrefKeys.PurchasedStoreItems(item.itemType), string.Join(",", ids));
            item.ItemPurchased();
            purchased = true;
            Debug.Log($"Bought {item.itemType} {item.itemId} for {item.price} gold");
        }

        PlayerPrefs.Save();
        foreach (StoreItemScript storeItem in items)
        {
            storeItem.UpdateUi();
            storeItem.ItemSelected(storeItem == item && purchased);
        }

        PlayerController player = GamePlayManager.Instance ? GamePlayManager.Instance.player : null;
        if (player)
        {
            WearItemsInUse(player);
            // A newly chosen character starts from the level start pose.
            if (!GamePlayManager.Instance.isGameStarted)
            {
                player.ResetToLevelStart();
            }
        }
    }

    /// <summary>
    /// Puts the character, shirt and finish dance in use on the actor.
    /// </summary>
    public void WearItemsInUse(ActorControllerBase actor)
    {
        StoreItemScript character = ItemInUse(StoreItemType.Character);
        actor.SetCharacterType(character ? character.characterPrefabId : 0);
        Texture shirt = ShirtInUse();
        if (shirt)
        {
            actor.SetCharacterTexture(shirt);
        }

        StoreItemScript dance = ItemInUse(StoreItemType.Animation);
        actor.SetAnimation(dance ? dance.animationClipId : 0);
    }
}
