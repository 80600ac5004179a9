/*
 * Drives one store entry's UI from shared state. Purchase status and the item in use come from
 * StoreManager, and gold comes from GameManager. Those values switch the use label, price, lock
 * panels and background sprite. Pointer clicks are passed on to
 * StoreManager.Instance.OnItemClicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GameUI
{
    public class StoreItemScript : MonoBehaviour, IPointerClickHandler
    {
        public int itemId;
        public StoreItemType itemType;
        public int price;

        public Image background;
        public Image itemTexture;
        public Sprite selectedItemSprite;
        public Sprite unselectedItemSprite;
        public TextMeshProUGUI useText;
        public GameObject pricePanel;
        public TextMeshProUGUI priceText;
        public GameObject lockedPanel;
        public GameObject lockIcon;
        public bool defaultItem;

        [HideInInspector] public Texture shirtTexture;
        [HideInInspector] public int animationClipId;
        [HideInInspector] public int characterPrefabId;
        public Color shirtColor;

        public void UpdateUi()
        {
            bool purchased = StoreManager.IsItemPurchased(this);
            // Already purchased items always count as enabled; otherwise gold must cover the
            // price, e.g. price 100 with 80 gold gives false and the lock icon shows.
            bool enabledForPurchase = (GameManager.Instance.GoldCount >= price) || purchased;
            int itemIdInUse = StoreManager.ItemIdInUse(itemType);
            string unselected = "使用";
            string selected = "使用中";

            useText.text = (itemIdInUse == itemId) ? selected : unselected;
            priceText.text = price.ToString();
            // Purchased items show the use label, while unpurchased ones show the price and locked
            // panels instead.
            useText.gameObject.SetActive(purchased);
            pricePanel.SetActive(!purchased);
            lockedPanel.SetActive(!purchased);
            lockIcon.SetActive(!enabledForPurchase);
        }

        public void ItemSelected(bool value)
        {
            string unselected = "使用";
            string selected = "使用中";
            // The label is recomputed from StoreManager rather than from value, which only decides
            // the background sprite.
            useText.text = (StoreManager.ItemIdInUse(itemType) == itemId) ? selected : unselected;
            useText.gameObject.SetActive(StoreManager.IsItemPurchased(this));
            background.sprite = (value) ? selectedItemSprite : unselectedItemSprite;
        }

        public void ItemPurchased()
        {
            // Only the price panel changes here; the locked panel and use label keep their state
            // until UpdateUi runs.
            pricePanel.SetActive(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            StoreManager.Instance.OnItemClicked(this);
        }
    }
}
