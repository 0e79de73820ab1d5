/*
 * Checks how the island shop panel opens and closes through taps on the top bar, the back key, the
 * side menu and the shop tutorial. Each test boots a fresh game, acts, then waits 0.2 seconds of
 * frames so slides finish before it reads IsOpen, IsTabShowing and the wood bar's raycast target.
 */
using JellyTools;
using PirateKings;
using UnityEngine;
using Xunit;
using static Game;
using static PirateKings.IslandItemType;

public class PanelTests {
    [Fact]
    public void TopBarOpensAndClosesThePanel() {
        var scene = Start(Server(statueLevel: 4));
        var gui = JellySingletonHolder<GUIManager, GUIManager>.Instance;
        // The finish-island view is shown first, so the test can see that opening the shop hides
        // it and closing keeps it hidden.
        gui.ShowFinishIsland();

        Assert.True(scene.TapTopBar());
        Wait(0.2f);
        Assert.Equal("UIClick", JellyServiceLocator.AudioManager.GetComponent<AudioSource>().Played[0].name);
        Assert.True(scene.Shop.IsOpen);
        Assert.False(gui.FinishedIsland.IsVisible);

        scene.TapTopBar();
        Wait(0.2f);
        Assert.False(scene.Shop.IsOpen);
        Assert.True(JellySingletonHolder<IslandNameView, IslandNameView>.Instance.IsOpen);
        Assert.False(gui.FinishedIsland.IsVisible);

        scene.Shop.SlideOpen();
        Wait(0.2f);
        Assert.True(scene.Shop.IsOpen && scene.Shop.IsTabShowing);
        // WaitSlideClose is a coroutine, so it closes the shop only once it is started on the
        // coroutine service and frames run.
        JellyServiceLocator.CoroutineService.StartCoroutine(scene.Shop.WaitSlideClose());
        Wait(0.2f);
        Assert.False(scene.Shop.IsOpen);
    }

    [Fact]
    public void BackKeyClosesAnOpenShopOnly() {
        int othersAsked = 0;
        // The handler counts each back-key request that reaches other menus and answers true.
        var scene = Start(Server(), () => JellyServiceLocator.AndroidInput.OnCloseMenu += () => ++othersAsked > 0);
        scene.TapTopBar();
        Wait(0.2f);

        // With the shop open, the shop takes the Escape, so the counter stays 0; the next Escape,
        // with the shop closed, reaches the handler.
        EngineLoop.Frame(0.1f, KeyCode.Escape);
        Wait(0.2f);
        Assert.False(scene.Shop.IsOpen);
        Assert.Equal(0, othersAsked);
        EngineLoop.Frame(0.1f, KeyCode.Escape);
        Assert.Equal(1, othersAsked);

        scene.TapTopBar();
        Wait(0.2f);
        // Once the shop object is destroyed, Escape goes on to the other handler even though the
        // shop had been opened.
        Object.Destroy(scene.Shop.gameObject);
        EngineLoop.Frame(0.1f, KeyCode.Escape);
        Assert.Equal(2, othersAsked);
    }

    [Fact]
    public void SideMenuHidesAndShowsTheTab() {
        var scene = Start(Server());
        scene.TapTopBar();
        Wait(0.2f);

        JellyServiceLocator.MainMenuInterface.OpenSideMenu();
        Wait(0.2f);
        // Opening the side menu closes the shop, hides its tab and stops the wood bar taking taps.
        Assert.False(scene.Shop.IsOpen || scene.Shop.IsTabShowing || scene.WoodBar.raycastTarget);
        // While the finish-island treasure plays, closing the side menu keeps the tab hidden; the
        // tab comes back only after IsPlaying is false.
        JellySingletonHolder<FinishIslandTreasure, FinishIslandTreasure>.Instance.IsPlaying = true;
        JellyServiceLocator.MainMenuInterface.CloseSideMenu();
        Wait(0.2f);
        Assert.False(scene.Shop.IsTabShowing);
        JellySingletonHolder<FinishIslandTreasure, FinishIslandTreasure>.Instance.IsPlaying = false;
        JellyServiceLocator.MainMenuInterface.CloseSideMenu();
        Wait(0.2f);
        Assert.True(scene.Shop.IsTabShowing && scene.WoodBar.raycastTarget);

        // An island at level 10 with every item at level 5 and undamaged keeps its tab hidden
        // after the side menu closes.
        var finished = Server(islandLevel: 10);
        foreach (var item in finished.Player.Island.Items)
            (item.Level, item.IsDamaged) = (5, false);
        scene = Start(finished);
        JellyServiceLocator.MainMenuInterface.OpenSideMenu();
        JellyServiceLocator.MainMenuInterface.CloseSideMenu();
        Wait(0.2f);
        Assert.False(scene.Shop.IsTabShowing);
    }

    [Fact]
    public void TutorialShopLocksAllButShipsUntilTheFirstBuy() {
        var server = Server();
        // In the BeforeShopOpened state the Ships row moves to the top, and Ships slot 0 is the
        // only buyable slot.
        server.Player.TutorialState = TutorialManager.TutorialState.BeforeShopOpened;
        var scene = Start(server);
        Assert.Equal(Ships, scene.Rows[0].transform.GetChild(0).GetComponent<PirateKings.Assets.Scripts.GUI.IslandShop.IslandShopItem>().IslandItemType);
        Assert.Equal("LLLLL", Row(scene, Tower));
        Assert.Equal("CLLLL", Row(scene, Ships));

        // Opening moves the tutorial on, disables the wood bar and ignores Escape, so the shop
        // stays open until Ships slot 0 is bought; that buy ends the tutorial and the usual Tower
        // row returns.
        scene.TapTopBar();
        Wait(0.2f);
        Assert.Equal(TutorialManager.TutorialState.BeforeFirstItemBought, TutorialManager.Instance.CurrentState);
        Assert.False(scene.WoodBar.raycastTarget);
        EngineLoop.Frame(0.1f, KeyCode.Escape);
        Wait(0.2f);
        Assert.True(scene.Shop.IsOpen);

        Assert.True(scene.TapItem(Ships, 0));
        Assert.False(TutorialManager.Instance.InTutorial);
        Assert.Equal("OCLLL", Row(scene, Tower));
    }
}
