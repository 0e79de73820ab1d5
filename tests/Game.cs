/*
 * Builds a game server from a JSON player state, boots the game against it and steps frames so
 * tests can read the island shop. Load clears the engine loop and the shop's singletons,
 * initialises GameManager with the server, runs the optional hook and then builds the scene. Start
 * adds 0.2 seconds of frames so startup work settles. Row, Flag, Text and Part find one shop item
 * by type and slot, then read its Animator or a named child.
 */
using System;
using JellyTools;
using PirateKings;
using PirateKings.Assets.Scripts.GUI.IslandShop;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the start does (GameManager.Init, the scene stand-in, frames) on a state of the test's own.
static class Game {
    // Island 1 prices: Tower 400 800 1500 2500 4000, House 300 600 1200 2000 3500, Ships 500 1000 1800 3000 5000,
    // Statue 350 700 1400 2200 3800, Farm 250 500 1000 1800 3000.
    public static GameServer Server(int cash = 5000, int islandLevel = 1, int statueLevel = 5, string sale = "") => new GameServer($$"""
        { "Player": { "Cash": {{cash}}, "Metadata": { "IslandName": "Test Isle" }, "Island": { "Level": {{islandLevel}}, "Items": [
            { "Type": "Tower", "Level": 1 }, { "Type": "House", "Level": 2, "IsDamaged": true }, { "Type": "Ships", "Level": 0 },
            { "Type": "Statue", "Level": {{statueLevel}} }, { "Type": "Farm", "Level": 3 } ] } },
          "Sale": { "SaleId": "sale-1", "IsValid": true, "Items": [ {{sale}} ] } }
        """);

    /// <summary>
    /// Builds one entry for the sale Items array of Server; with the defaults the sale has 3 of its
    /// 10 units of time left.
    /// </summary>
    public static string SaleItem(string type, int level, int price, int remaining = 3, int duration = 10) =>
        $$"""{ "ItemType": "{{type}}", "ItemLevel": {{level}}, "Price": {{price}}, "RemainingTime": {{remaining}}, "SaleDuration": {{duration}} }""";

    public static IslandShopScene Start(GameServer server, Action beforeScene = null) {
        var scene = Load(server, beforeScene);
        Wait(0.2f);
        return scene;
    }

    public static IslandShopScene Load(GameServer server, Action beforeScene = null) {
        // Every test starts from a reset loop and emptied holders, so singletons left from an
        // earlier test are rebuilt rather than reused; tests run one at a time for the same
        // reason.
        EngineLoop.Reset();
        JellySingletonHolder<IWheel, Wheel>.Instance = null;
        JellySingletonHolder<SlotMachine, SlotMachine>.Instance = null;
        JellySingletonHolder<IslandCashCollector, IslandCashCollector>.Instance = null;
        JellySingletonHolder<GUIManager, GUIManager>.Instance = null;
        JellySingletonHolder<IslandNameView, IslandNameView>.Instance = null;
        JellySingletonHolder<FinishIslandTreasure, FinishIslandTreasure>.Instance = null;
        JellySingletonHolder<GameManager, GameManager>.Instance.Init(server);
        // Runs after Init but before the scene is built, so a test can subscribe to services such
        // as the back-key handler first.
        beforeScene?.Invoke();
        return new IslandShopScene();
    }

    public static void Wait(float seconds) {
        // Steps fixed 1/30-second frames until the summed time reaches seconds, so waits round up
        // to whole frames and zero or negative waits run none.
        for (float time = 0; time < seconds; time += 1f / 30)
            EngineLoop.Frame(1f / 30);
    }

    // One letter a slot: O owned, D repair, C buyable, L locked.
    public static string Row(IslandShopScene scene, IslandItemType type) {
        var row = "";
        for (int slot = 0; slot < 5; slot++) {
            var animator = scene.Shop.ReturnItem(type, slot).GetComponent<Animator>();
            // Damaged wins over purchased, and purchased over enabled, so a damaged owned slot
            // reads D; anything not enabled reads L.
            row += animator.GetBool("IsDamaged") ? 'D' : animator.GetBool("IsPurchased") ? 'O' : animator.GetBool("IsEnabled") ? 'C' : 'L';
        }
        return row;
    }

    public static bool Flag(IslandShopScene scene, IslandItemType type, int slot, string parameter) =>
        scene.Shop.ReturnItem(type, slot).GetComponent<Animator>().GetBool(parameter);

    public static string Text(IslandShopScene scene, IslandItemType type, int slot, string part) =>
        Part(scene, type, slot, part).GetComponent<TextMeshProUGUI>().text;

    public static Transform Part(IslandShopScene scene, IslandItemType type, int slot, string part) =>
        scene.Shop.ReturnItem(type, slot).transform.Find(part);
}
