/*
 * Checks how a server sale reaches the shop. It covers the price and IsOnSale flag on the matching
 * slot, the countdown clock and its analytics reports. It also covers sale answers that are
 * invalid, empty, meant for another island, or that arrive after the shop is destroyed.
 */
using JellyTools;
using PirateKings;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;
using static PirateKings.IslandItemType;

public class SaleTests {
    [Fact]
    public void SaleShowsItsPriceCountsDownAndEnds() {
        // Tower level 2 is slot 1, normally priced 800, here sold at 600.
        var server = Server(sale: SaleItem("Tower", 2, 600));
        var scene = Start(server);
        var fill = Part(scene, Tower, 1, "DurationClock").Find("Fill").GetComponent<Image>();

        Assert.Equal("600", Text(scene, Tower, 1, "PriceEnabled"));
        Assert.True(Flag(scene, Tower, 1, "IsOnSale"));
        Assert.True(scene.Shop.IsItemOnSale(Tower, 1));
        Assert.False(scene.Shop.IsItemOnSale(Tower, 2));
        Assert.Equal("sale-1", AnalyticsManager.ExpectedCashSpentInSale);
        EngineLoop.Frame(0.05f); // off the second boundary, so the countdown and the per-second report don't tie
        // After 1.55 of the 3 seconds left, about 1.45 of the 10-second duration remains, so the
        // clock fill is near 0.145.
        Wait(1.5f);
        Assert.Equal(2, AnalyticsManager.IslandShopItemSaleTimer);
        Assert.InRange(fill.fillAmount, 0.1f, 0.2f);
        Assert.False(Part(scene, Tower, 1, "SaleEnding").gameObject.activeSelf);

        // Past the 3 seconds the SaleEnding marker shows and the fill reaches 0; the reset timer
        // then stays -1, so the ended sale sends no more per-second reports.
        Wait(2);
        Assert.True(Part(scene, Tower, 1, "SaleEnding").gameObject.activeSelf);
        Assert.Equal(0, fill.fillAmount);
        AnalyticsManager.SetIslandShopItemSaleTimer(-1);
        Wait(2);
        Assert.Equal(-1, AnalyticsManager.IslandShopItemSaleTimer);
        server.Player.Cash = 4999;
        // A new login redraws from the server without the ended sale, so slot 1 is back at 800.
        JellyServiceLocator.CkmClient.Login();
        Assert.Equal("800", Text(scene, Tower, 1, "PriceEnabled"));
        Assert.False(Flag(scene, Tower, 1, "IsOnSale"));
        Assert.True(scene.TapItem(Tower, 1));
        Assert.False(AnalyticsManager.IslandShopItemSale);
        Assert.Equal(4399, JellyServiceLocator.CkmClient.LatestPlayerImage.Cash); // the server stand-in keeps its sale
    }

    [Fact]
    public void SaleAnswersThatChangeNothingOrComeAgain() {
        var server = Server(sale: SaleItem("Tower", 1, 100));
        var scene = Start(server);
        var saleManager = scene.Shop.IslandShopSaleManager;

        // Tower level 1 is already owned, so a sale on it changes neither slot 0's price nor its
        // flag, and SaleEnding never shows.
        Assert.Equal("400", Text(scene, Tower, 0, "PriceEnabled"));
        Assert.False(Flag(scene, Tower, 0, "IsOnSale"));
        Wait(4);
        Assert.False(Part(scene, Tower, 0, "SaleEnding").gameObject.activeSelf);

        server.Sale = Server(sale: SaleItem("Tower", 2, 100)).Sale;
        server.Sale.IsValid = false;
        server.Sale.SaleId = "invalid";
        // An invalid answer applies no items, but its id still becomes the expected sale id; a
        // valid answer with no items changes nothing either.
        saleManager.GetSaleData();
        server.Sale.IsValid = true;
        server.Sale.Items.Clear();
        saleManager.GetSaleData();
        Assert.Equal("800", Text(scene, Tower, 1, "PriceEnabled"));
        Assert.False(scene.Shop.IsItemOnSale(Tower, 1));
        Assert.Equal("invalid", AnalyticsManager.ExpectedCashSpentInSale);

        server.Sale = Server(sale: SaleItem("Ships", 1, 100)).Sale;
        server.Sale.SaleId = "island-2";
        // The sale is for Ships level 1 on island 2; raising the island level and logging in puts
        // Ships slot 0 on sale.
        server.Player.Island.Level = 2;
        JellyServiceLocator.CkmClient.Login();
        Assert.True(scene.Shop.IsItemOnSale(Ships, 0));
        Assert.Equal("island-2", AnalyticsManager.ExpectedCashSpentInSale);

        // After the shop and island manager are destroyed, later sale fetches and logins neither
        // change the sale id nor restart the timer.
        Object.Destroy(scene.Shop.gameObject);
        Object.Destroy(JellySingletonHolder<IslandManager, IslandManager>.Instance.gameObject);
        server.Sale.SaleId = "after-destroy";
        saleManager.GetSaleData();
        Assert.Equal("island-2", AnalyticsManager.ExpectedCashSpentInSale);
        server.Player.Island.Level = 3;
        JellyServiceLocator.CkmClient.Login();
        AnalyticsManager.SetIslandShopItemSaleTimer(-1);
        Wait(1.1f);
        Assert.Equal(-1, AnalyticsManager.IslandShopItemSaleTimer);
    }
}
