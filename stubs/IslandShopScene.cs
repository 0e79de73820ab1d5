// Stand-in for what the engine loads from the game scene and the island shop item prefab: the island
// manager, the shop panel with its five rows, wood bar and top bar, and the item prefab kept aside.
// Like the engine, it builds the objects inactive, sets their serialized fields, then activates them.
using System.Reflection;
using PirateKings;
using PirateKings.Assets.Scripts.GUI.IslandShop;
using PirateKings.Input.GUI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IslandShopScene {
    private const int SHOP_LINE_COUNT = 5;
    private const float ITEM_MIN_WIDTH = 120;

    public IslandShopScene() {
        var managerObject = new GameObject("IslandManager") { activeSelf = false };
        var islandManager = managerObject.AddComponent<IslandManager>();
        var shopObject = new GameObject("IslandShop") { activeSelf = false };
        var animator = shopObject.AddComponent<Animator>();
        Shop = shopObject.AddComponent<IslandShop>();
        Rows = new LayoutGroup[SHOP_LINE_COUNT];
        for (int i = 0; i < SHOP_LINE_COUNT; i++)
            Rows[i] = Child(shopObject, "ShopLine" + i).AddComponent<LayoutGroup>();
        WoodBar = Child(shopObject, "WoodBar").AddComponent<Image>();
        Shop.TopBar = Child(shopObject, "TopBar");
        Set(Shop, "_shopLines", Rows);
        Set(Shop, "_islandShopItemPtefab", BuildItemPrefab());
        Set(Shop, "_animator", animator);
        Set(Shop, "_woodBarImage", WoodBar);
        Set(islandManager, "_islandShop", Shop);
        managerObject.SetActive(true);
        shopObject.SetActive(true);
    }

    public IslandShop Shop { get; }
    public LayoutGroup[] Rows { get; }
    public Image WoodBar { get; }

    // The engine's event system: a tap reaches the top bar only while the wood bar takes touches, and an
    // item only while its button is interactable, which the prefab's animator allows for a buyable or repair slot.
    public bool TapTopBar() {
        if (WoodBar.raycastTarget)
            Shop.TopBarClicked();
        return WoodBar.raycastTarget;
    }

    public bool TapItem(IslandItemType type, int slot) {
        var item = Shop.ReturnItem(type, slot);
        var animator = item.GetComponent<Animator>();
        bool interactable = animator.GetBool("IsEnabled") && (!animator.GetBool("IsPurchased") || animator.GetBool("IsDamaged"));
        if (interactable)
            item.OnRelease();
        return interactable;
    }

    private static IslandShopItem BuildItemPrefab() {
        var item = Child(new GameObject("Prefabs") { activeSelf = false }, "IslandShopItem");
        item.AddComponent<LayoutElement>().minWidth = ITEM_MIN_WIDTH;
        var view = item.AddComponent<IslandShopItem>();
        Set(view, "_animator", item.AddComponent<Animator>());
        Set(view, "_priceTextEnabled", Child(item, "PriceEnabled").AddComponent<TextMeshProUGUI>());
        Set(view, "_priceTextDisabled", Child(item, "PriceDisabled").AddComponent<TextMeshProUGUI>());
        Set(view, "_specialText", Child(item, "Special").AddComponent<TextMeshProUGUI>());
        Set(view, "_image", Child(item, "Image").AddComponent<Image>());
        Set(view, "_saleTimer", Child(item, "StopWatch").AddComponent<StopWatch>());
        var clock = Child(item, "DurationClock").AddComponent<DurationClock>();
        Set(view, "_clock", clock);
        Set(clock, "_fill", Child(clock.gameObject, "Fill").AddComponent<Image>());
        var saleEnding = Child(item, "SaleEnding");
        saleEnding.SetActive(false);
        Set(view, "_saleEnding", saleEnding);
        return view;
    }

    private static GameObject Child(GameObject parent, string name) {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    private static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
