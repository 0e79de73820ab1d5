// The start: the engine's part and no more. It starts the game on the server state named on the
// command line, loads the scene stand-in, runs frames, and reads commands from standard input as the
// device's touch screen and back key, printing the screen as text before the first command and after each.
using System;
using System.Globalization;
using System.IO;
using JellyTools;
using PirateKings;
using PirateKings.Assets.Scripts.GUI.IslandShop;
using TMPro;
using UnityEngine;

// One simulated frame is a thirtieth of a second; Run steps in these, so the 0.2 s settle is about
// six frames, the exact count depending on float rounding of the summed steps.
const float FRAME_TIME = 1f / 30;
const float SETTLE_TIME = 0.2f;

if (args.Length != 1) {
    Console.Error.WriteLine("usage: dotnet run --project example -- STATE.json");
    return 1;
}
// Init has to come before the scene is built: it fills the service locator and logs in, and
// IslandManager.Start reads both. A missing state file throws here and ends the program.
JellySingletonHolder<GameManager, GameManager>.Instance.Init(new GameServer(File.ReadAllText(args[0])));
string badge = "none";
// The badge stays "none" until the event bus reports a count; after that it shows the last count
// reported.
JellyServiceLocator.GameplayEventBus.AvailableShopItemsCountChanged += count => badge = count.ToString();
// Building the scene activates its objects, so their Awake and OnEnable run now; their Start waits
// for the first frame inside Run.
var scene = new IslandShopScene();
Run(SETTLE_TIME);
Print();

// Reads until standard input ends, when ReadLine returns null.
for (string line; (line = Console.ReadLine()) != null;) {
    // Empty entries are dropped, so repeated spaces don't matter and a blank line is skipped
    // without any output.
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    Console.WriteLine("> " + line.Trim());
    try {
        switch (words[0]) {
            case "top":
                if (!scene.TapTopBar())
                    Console.WriteLine("(the top bar takes no touch now)");
                break;
            case "item":
                // The type name is matched ignoring case. A missing word throws
                // IndexOutOfRangeException, an unknown type ArgumentException and a bad number
                // FormatException; the catch below turns all three into the usage line.
                if (!scene.TapItem(Enum.Parse<IslandItemType>(words[1], true), int.Parse(words[2])))
                    Console.WriteLine("(that item takes no touch)");
                break;
            // The back key is down for exactly one frame, which is when AndroidInput's Update sees
            // it.
            case "back": EngineLoop.Frame(FRAME_TIME, KeyCode.Escape); break;
            // "menu" with any other second word falls to default and throws FormatException;
            // "menu" alone throws IndexOutOfRangeException when words[1] is read.
            case "menu" when words[1] == "open": JellyServiceLocator.MainMenuInterface.OpenSideMenu(); break;
            case "menu" when words[1] == "close": JellyServiceLocator.MainMenuInterface.CloseSideMenu(); break;
            // The invariant culture makes "0.5" parse the same whatever the machine's locale.
            case "wait": Run(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
            default: throw new FormatException();
        }
    } catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException) {
        Console.WriteLine("commands: top | item TYPE SLOT (slot 0..4) | back | menu open | menu close | wait SECONDS");
        continue;
    }
    // After each accepted command the frames run for a moment, so Update calls and coroutines take
    // effect before the screen is printed.
    Run(SETTLE_TIME);
    Print();
}
return 0;

void Run(float seconds) {
    // Counts up from zero while the total is below the target, so any positive time shorter than a
    // frame still runs one frame, and zero or a negative time runs none.
    for (float time = 0; time < seconds; time += FRAME_TIME)
        EngineLoop.Frame(FRAME_TIME);
}

void Print() {
    var nameView = JellySingletonHolder<IslandNameView, IslandNameView>.Instance;
    // N0 prints cash with group separators and no decimals, for example 12,500.
    Console.WriteLine($"cash {JellyServiceLocator.CkmClient.LatestPlayerImage.Cash:N0} | badge {badge} | shop open {YesNo(scene.Shop.IsOpen)}, tab {YesNo(scene.Shop.IsTabShowing)}"
        + $" | finish-island banner {YesNo(JellySingletonHolder<GUIManager, GUIManager>.Instance.FinishedIsland.IsVisible)}"
        + $" | island name {(nameView.IsOpen ? nameView.IslandName : "hidden")}");
    foreach (var row in scene.Rows) {
        // Each row is labelled with the item type of its first child; the loop below expects every
        // row to have at least five children.
        Console.WriteLine(row.transform.GetChild(0).GetComponent<IslandShopItem>().IslandItemType);
        for (int slot = 0; slot < 5; slot++) {
            var item = row.transform.GetChild(slot);
            var animator = item.GetComponent<Animator>();
            // An unset animator parameter reads as false. Each false flag prints as dashes of the
            // same length, for example "cash" becomes "----", which keeps the columns aligned.
            string Flag(string parameter, string word) => animator.GetBool(parameter) ? word : new string('-', word.Length);
            Console.WriteLine($"  {slot}: {Flag("IsPurchased", "owned")} {Flag("IsDamaged", "damaged")} {Flag("IsEnabled", "enabled")} {Flag("IsEnoughCash", "cash")} {Flag("IsOnSale", "sale")}"
                + $" | price {item.Find("PriceEnabled").GetComponent<TextMeshProUGUI>().text}"
                + $" | special \"{item.Find("Special").GetComponent<TextMeshProUGUI>().text}\""
                + (item.Find("SaleEnding").gameObject.activeSelf ? " | SALE ENDING" : ""));
        }
    }
}

static string YesNo(bool value) => value ? "yes" : "no";
