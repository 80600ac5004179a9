/*
 * Checks the store: buying items with gold, putting them in use, and how purchases and the in-use
 * choice reach what the player and opponents wear. Click delivers a pointer click as a tap would,
 * and Wears reads the texture on an actor's character. Each test sets GoldCount before Game.Start,
 * so the store opens with that balance.
 */
using System.Linq;
using GameUI;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class StoreTests
{
    public StoreTests() => Engine.Reset();

    static void Click(StoreItemScript item) => item.OnPointerClick(new PointerEventData());

    static Texture Wears(ActorControllerBase actor) => actor.SelectedCharacter.meshRenderer.sharedMaterial.mainTexture;

    [Fact]
    public void AClickBuysWhenTheGoldCoversThePriceThenPutsInUse()
    {
        PlayerPrefs.SetInt("GoldCount", 100);
        var s = Game.Start();
        var free = s.storeManager.items[0];
        var shirt = s.storeManager.items[1];
        // Item 1 costs 150. With only 100 gold, a click buys nothing and the item stays locked.
        Assert.Equal("150", shirt.priceText.text);
        Assert.True(shirt.lockIcon.activeSelf && shirt.lockedPanel.activeSelf && shirt.pricePanel.activeSelf);
        Assert.False(shirt.useText.gameObject.activeSelf);
        Click(shirt);
        Assert.Equal(100, GameManager.Instance.GoldCount);
        Assert.False(StoreManager.IsItemPurchased(shirt));
        Assert.True(shirt.lockIcon.activeSelf);

        // With exactly 150 gold the purchase goes through and spends all of it. The shirt is not
        // yet in use, so the free item keeps its in-use label.
        GameManager.Instance.GoldCount = 150;
        Click(shirt);
        Assert.Equal(0, GameManager.Instance.GoldCount);
        Assert.True(StoreManager.IsItemPurchased(shirt));
        Assert.False(shirt.lockIcon.activeSelf || shirt.lockedPanel.activeSelf || shirt.pricePanel.activeSelf);
        Assert.Equal(("使用", "使用中"), (shirt.useText.text, free.useText.text));

        // A second click on an owned item costs nothing and puts it in use. The player then wears
        // it, and opponents never do.
        Click(shirt);
        Assert.Equal(0, GameManager.Instance.GoldCount);
        Assert.Equal(("使用中", "使用"), (shirt.useText.text, free.useText.text));
        Assert.Same(shirt.shirtTexture, Wears(s.player));
        for (int i = 0; i < 20; i++)
        {
            s.ais.ForEach(ai => ai.GenerateRandomSkin());
            Assert.DoesNotContain(shirt.shirtTexture, s.ais.Select(Wears));
            Assert.Equal(3, s.ais.Select(Wears).Distinct().Count());
        }
        Assert.Null(Engine.LastException);
    }

    [Fact]
    public void PurchasesAreKeptPerTypeAndThePlayerWearsWhatIsInUse()
    {
        PlayerPrefs.SetInt("GoldCount", 1000);
        var s = Game.Start();
        var items = s.storeManager.items;
        // Item 1 shows no lock icon when the gold covers its price, though its locked panel is
        // still up.
        Assert.False(items[1].lockIcon.activeSelf);
        Assert.True(items[1].lockedPanel.activeSelf);
        // Buying items 1 and 2 and tapping item 5 twice leaves 350 of the 1000 gold. Afterwards
        // character id 1 is in use and the player shows it.
        Click(items[1]);
        Assert.False(StoreManager.IsItemPurchased(items[5]));
        Click(items[2]);
        Click(items[5]);
        Click(items[5]);
        Assert.Equal(350, GameManager.Instance.GoldCount);
        Assert.True(StoreManager.IsItemPurchased(items[1]) && StoreManager.IsItemPurchased(items[2]));
        Assert.Equal(1, StoreManager.ItemIdInUse(StoreItemType.Character));
        Assert.Equal(1, s.player.SelectedCharacter.characterId);

        // Putting item 0 in use costs nothing. It becomes shirt 0 and gets the selected
        // background, while item 5 shows the unselected one.
        Click(items[0]);
        Assert.Equal(350, GameManager.Instance.GoldCount);
        Assert.Equal(0, StoreManager.ItemIdInUse(StoreItemType.Shirt));
        Assert.Same(items[0].shirtTexture, Wears(s.player));
        Assert.Same(items[0].selectedItemSprite, items[0].background.sprite);
        Assert.Same(items[5].unselectedItemSprite, items[5].background.sprite);
    }
}
