/*
 * Checks how the shop draws and sells. It covers row order and slot states taken from the server
 * island, prices and cash flags, and sprite cuts from a tk2d atlas for each flip mode. It also
 * covers buying and repairing, redraws on cash changes, the available-items badge, and builds the
 * server refuses.
 */
using System.Collections.Generic;
using JellyTools;
using PirateKings;
using PirateKings.Assets.Scripts.GUI.IslandShop;
using tk2dRuntime.TileMap;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static PirateKings.IslandItemType;

public class ShopTests {
    [Fact]
    public void StartShowsTheServersIslandInRows() {
        // On a level-2 island the rows run House, Ships, Farm, Statue, Tower. Tower slot 1 shows
        // 1,600 in both price texts, twice the island-1 price of 800; 5000 cash covers it but not
        // slot 4.
        var scene = Start(Server(islandLevel: 2));

        var rowTypes = new List<IslandItemType>();
        foreach (var row in scene.Rows)
            rowTypes.Add(row.transform.GetChild(0).GetComponent<IslandShopItem>().IslandItemType);
        Assert.Equal(new[] { House, Ships, Farm, Statue, Tower }, rowTypes);
        Assert.Equal("OCLLL", Row(scene, Tower));
        Assert.Equal("1,600", Text(scene, Tower, 1, "PriceEnabled"));
        Assert.Equal("1,600", Text(scene, Tower, 1, "PriceDisabled"));
        Assert.True(Flag(scene, Tower, 1, "IsEnoughCash"));
        Assert.False(Flag(scene, Tower, 4, "IsEnoughCash"));
        var sprite = Part(scene, Tower, 1, "Image").GetComponent<Image>().sprite;
        Assert.Equal(new Rect(128, 0, 128, 128), sprite.rect);
    }

    [Fact]
    public void UpdateShopStateRules() {
        var scene = Start(Server());

        // Tower at level 1 owns slot 0 and offers slot 1. House at level 2, damaged, shows its top
        // owned slot as a repair. Ships at level 0 offers only slot 0, Statue at 5 owns every
        // slot, and Farm at 3 offers slot 3.
        Assert.Equal("OCLLL", Row(scene, Tower));
        Assert.Equal("ODLLL", Row(scene, House));
        Assert.Equal("CLLLL", Row(scene, Ships));
        Assert.Equal("OOOOO", Row(scene, Statue));
        Assert.Equal("OOOCL", Row(scene, Farm));
        // The repair slot shows a price of 300 and the fix label instead of the level-2 price of
        // 600.
        Assert.Equal("300", Text(scene, House, 1, "PriceEnabled"));
        Assert.Equal("fix", Text(scene, House, 1, "Special"));
    }

    [Fact]
    public void SetItemImageCutsEachFlipMode() {
        var scene = Start(Server());
        var item = scene.Shop.ReturnItem(Tower, 0);
        var image = Part(scene, Tower, 0, "Image").GetComponent<Image>();
        Vector2 V(float x, float y) => new Vector2(x, y);
        // A 64 by 128 texture with UVs from .25 to .75 across and .125 to .5 up cuts x 16 to 48
        // and y 16 to 64, so every level gives Rect(16, 16, 32, 48). Tower_2 and Tower_3 list the
        // same corners in flipped order.
        var atlas = new tk2dSpriteCollectionData {
            textures = new Texture[] { new Texture2D(64, 128) },
            spriteDefinitions = new[] {
                new tk2dSpriteDefinition { name = "Tower_1", flipped = tk2dSpriteDefinition.FlipMode.None, uvs = new[] { V(.25f, .125f), V(.75f, .125f), V(.25f, .5f), V(.75f, .5f) } },
                new tk2dSpriteDefinition { name = "Tower_2", flipped = tk2dSpriteDefinition.FlipMode.Tk2d, uvs = new[] { V(.25f, .125f), V(.25f, .5f), V(.75f, .125f), V(.75f, .5f) } },
                new tk2dSpriteDefinition { name = "Tower_3", flipped = tk2dSpriteDefinition.FlipMode.TPackerCW, uvs = new[] { V(.25f, .125f), V(.25f, .5f), V(.75f, .125f), V(.75f, .5f) } },
            },
        };

        // The Tk2d flip turns the image 90 degrees about a left-middle pivot. TPackerCW keeps
        // rotation 0 but anchors at x .15. Every case keeps the 1.5 scale passed to SetItem.
        foreach (var (level, pivot, anchor, angle) in new[] { (1, V(.5f, 0), V(.5f, 0), 0f), (2, V(0, .5f), V(.5f, 0), 90f), (3, V(.5f, 0), V(.15f, 0), 0f) }) {
            item.SetItem(Tower, level, IslandShopItemState.Current, 100, 1.5f, atlas);
            Assert.Equal(new Rect(16, 16, 32, 48), image.sprite.rect);
            Assert.Equal(V(.5f, .5f), image.sprite.pivot);
            Assert.Equal(pivot, image.rectTransform.pivot);
            Assert.Equal(anchor, image.rectTransform.anchorMin);
            Assert.Equal(anchor, image.rectTransform.anchorMax);
            Assert.Equal(angle, image.transform.rotation.eulerAngles.z);
            Assert.Equal(1.5f, image.transform.localScale.x);
        }
    }

    [Fact]
    public void BuyAndRepairTakeCashAndRedraw() {
        var server = Server(cash: 1000);
        var scene = Start(server);

        // Buying Tower slot 1 takes 800 of 1000, leaving 200. It opens slot 2 and clears that
        // slot's cash flag, since 1500 is more than 200.
        Assert.True(scene.TapItem(Tower, 1));
        Assert.Equal(200, JellyServiceLocator.CkmClient.LatestPlayerImage.Cash);
        Assert.Equal("OOCLL", Row(scene, Tower));
        Assert.False(Flag(scene, Tower, 2, "IsEnoughCash"));

        // With 200 cash the 300 House repair accepts the tap but takes nothing. After a login with
        // 1000 it takes 300, leaving 700, and opens House slot 2.
        Assert.True(scene.TapItem(House, 1));
        Assert.Equal(200, JellyServiceLocator.CkmClient.LatestPlayerImage.Cash);
        server.Player.Cash = 1000;
        JellyServiceLocator.CkmClient.Login();
        Assert.True(scene.TapItem(House, 1));
        Assert.Equal(700, JellyServiceLocator.CkmClient.LatestPlayerImage.Cash);
        Assert.Equal("OOCLL", Row(scene, House));

        // Owned slot 0 and locked slot 4 refuse taps, so the Tower stays at level 2.
        Assert.False(scene.TapItem(Tower, 0));
        Assert.False(scene.TapItem(Tower, 4));
        Assert.Equal(2, server.Player.Island[Tower].Level);
    }

    [Fact]
    public void CashChangeAloneRedrawsOnlyBuyableAndRepairSlots() {
        var server = Server();
        var scene = Start(server);
        int reports = 0;
        JellyServiceLocator.GameplayEventBus.AvailableShopItemsCountChanged += count => reports++;

        // At 700 cash, Tower slot 1's 800 is out of reach and one badge report follows; a second
        // login with the same cash sends none.
        server.Player.Cash = 700;
        JellyServiceLocator.CkmClient.Login();
        Assert.False(Flag(scene, Tower, 1, "IsEnoughCash"));
        Assert.True(Flag(scene, Statue, 4, "IsEnoughCash"));
        Assert.Equal(1, reports);

        JellyServiceLocator.CkmClient.Login();
        Assert.Equal(1, reports);
    }

    [Fact]
    public void BadgeWaitsForSpinsAndRepeatsOnGoldClaim() {
        var server = Server();
        var scene = Load(server);
        // Before any frame runs the balance is -1; after 0.2 seconds of frames it is 11.
        Assert.Equal(-1, scene.Shop.GetItemBalance());
        Wait(0.2f);
        var badge = new List<int>();
        JellyServiceLocator.GameplayEventBus.AvailableShopItemsCountChanged += badge.Add;
        Assert.Equal(11, scene.Shop.GetItemBalance());

        var wheel = (Wheel)JellySingletonHolder<IWheel, Wheel>.Instance;
        // A cash change during a wheel spin holds the badge until the spin ends, which then
        // reports 2 at 700 cash. The slot machine's end reports 4 at 5000 cash, and a gold claim
        // reports 4 again though the count is unchanged.
        wheel.Spin();
        server.Player.Cash = 700;
        JellyServiceLocator.CkmClient.Login();
        Assert.Empty(badge);
        wheel.FinishSpin(new WheelSegmentEconomy());
        Assert.Equal(new[] { 2 }, badge);

        var slotMachine = JellySingletonHolder<SlotMachine, SlotMachine>.Instance;
        slotMachine.Spin();
        server.Player.Cash = 5000;
        JellyServiceLocator.CkmClient.Login();
        slotMachine.FinishSpin();
        JellySingletonHolder<IslandCashCollector, IslandCashCollector>.Instance.ClaimGold(100);
        Assert.Equal(new[] { 2, 4, 4 }, badge);
    }

    [Fact]
    public void ServerRefusesBuildsItCannotMake() {
        var server = Server(cash: 500);

        // With 500 cash, building Tower slot 1 at 800 leaves both cash and level unchanged. The
        // damaged House stays damaged, Ships built with the flag set stays at 0, and a full Statue
        // stays at 5 without any charge.
        Assert.Equal(500, server.BuildIslandItem(Tower, false).Cash);
        Assert.Equal(1, server.BuildIslandItem(Tower, false).Island[Tower].Level);
        Assert.True(server.BuildIslandItem(House, false).Island[House].IsDamaged);
        Assert.Equal(0, server.BuildIslandItem(Ships, true).Island[Ships].Level);
        server.Player.Cash = 100000;
        Assert.Equal(5, server.BuildIslandItem(Statue, false).Island[Statue].Level);
        Assert.Equal(100000, server.Player.Cash);
    }
}
