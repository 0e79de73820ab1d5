/*
 * Game model and managers around the island shop. Player state is read from
 * CkmClient.LatestPlayerImage. IslandManager injects and opens the shop on Start, then hands it
 * each new island image, skipping images whose item key is unchanged. Purchases go from
 * PlayerIsland.TryBuildingItem through CkmClient and come back as a new image. GameManager.Init
 * must run first: it creates the services, registers the bindings that shop injection needs, logs
 * in and sets the tutorial state. Prices scale a per-type, per-level table by island level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JellyTools;
using JellyTools.Extensions;
using PirateKings.AssetBundleManagment.IslandAssetBundlePackages;
using PirateKings.Assets.Scripts.GUI.IslandShop;
using PirateKings.Assets.Scripts.Web_Service;
using PirateKings.Framework.Services;
using PirateKings.GUI.MainMenu;
using PirateKings.Input;
using tk2dRuntime.TileMap;
using UnityEngine;

namespace PirateKings {
    public enum IslandItemType { Tower, House, Ships, Statue, Farm }

    public class IslandItem {
        public IslandItemType Type;
        public int Level;
        public bool IsDamaged;
    }

    public class PlayerMetadata {
        public string IslandName { get; set; }
    }

    public class WheelEconomy { }

    public class WheelSegmentEconomy { }

    public class Player {
        public int Cash { get; set; }
        public PlayerIsland Island { get; set; }
        public PlayerMetadata Metadata { get; set; }
        public WheelEconomy WheelEconomy { get; set; }
        public TutorialManager.TutorialState? TutorialState { get; set; }
    }

    public class PlayerIsland : IComparable<PlayerIsland> {
        public int Level { get; set; }
        public List<IslandItem> Items { get; set; } = new List<IslandItem>();

        /// <summary>
        /// Returns the first item of that type, or null when the island has none.
        /// </summary>
        public IslandItem this[IslandItemType type] => Items.Find(item => item.Type == type);

        /// <summary>
        /// Islands are equal when their keys match exactly. A null other compares as greater, so
        /// the first image handed in is never taken as unchanged.
        /// </summary>
        public int CompareTo(PlayerIsland other) => other == null ? 1 : string.CompareOrdinal(Key(), other.Key());

        /// <summary>
        /// For example, level 2 with Tower level 3 undamaged and Farm level 1 damaged gives
        /// "2:Tower3False,Farm1True". Item order is part of the key, so the same items in another
        /// order compare as different.
        /// </summary>
        private string Key() => Level + ":" + string.Join(",", Items.Select(item => $"{item.Type}{item.Level}{item.IsDamaged}"));

        public int GetItemBalance() => Items.Sum(item => item.Level);

        /// <summary>
        /// Nothing is returned here; the new island arrives through CkmClient's state-changed
        /// event.
        /// </summary>
        public void TryBuildingItem(IslandItemType type, bool repair) => JellyServiceLocator.CkmClient.BuildIslandItem(type, repair);
    }

    public class ItemContainerBase {
        /// <summary>
        /// For example, House level 3 damaged is named "House_3_Damaged".
        /// </summary>
        public static string GetItemName(IslandItemType type, int level, bool isDamaged) => $"{type}_{level}" + (isDamaged ? "_Damaged" : "");
    }

    public class IslandManager : MonoBehaviour {
        private const int MAX_ITEM_LEVEL = 5;
        private const int LAST_ISLAND_LEVEL = 10;
        /// <summary>
        /// Rows follow IslandItemType order (Tower, House, Ships, Statue, Farm) and columns follow
        /// item levels 1 to 5.
        /// </summary>
        private static readonly int[,] ITEM_PRICES = {
            { 400, 800, 1500, 2500, 4000 },
            { 300, 600, 1200, 2000, 3500 },
            { 500, 1000, 1800, 3000, 5000 },
            { 350, 700, 1400, 2200, 3800 },
            { 250, 500, 1000, 1800, 3000 },
        };

        [SerializeField] private IslandShop _islandShop;
        private PlayerIsland _handedIsland;

        public PlayerIsland PlayerIsland => JellyServiceLocator.CkmClient.LatestPlayerImage.Island;
        /// <summary>
        /// True only on the last island, level 10, once every item is complete.
        /// </summary>
        public bool DidFinishMaxIsland => PlayerIsland.Level == LAST_ISLAND_LEVEL && CheckIslandCompletion();

        void Awake() {
            // Replaces any instance the holder made lazily, so later lookups get this scene
            // object.
            JellySingletonHolder<IslandManager, IslandManager>.Instance = this;
        }

        void Start() {
            // Injection has to happen before the shop coroutines run, because they use its
            // [Inject] properties.
            Injector.Inject(_islandShop);
            StartCoroutine(_islandShop.SetIslandShopVisibility(true));
            // Subscribing first and then handing the current image directly means the shop
            // receives the starting island without waiting for a state change.
            JellyServiceLocator.CkmClient.OnPlayerStateChanged += HandIsland;
            HandIsland(JellyServiceLocator.CkmClient.LatestPlayerImage);
        }

        void OnDestroy() {
            JellyServiceLocator.CkmClient.OnPlayerStateChanged -= HandIsland;
        }

        private void HandIsland(Player player) {
            // On the first call _handedIsland is null, so CompareTo returns 1 and the shop is
            // updated.
            if (player.Island.CompareTo(_handedIsland) == 0)
                return;
            _handedIsland = player.Island;
            StartCoroutine(_islandShop.UpdateShop(player.Island, false));
        }

        /// <summary>
        /// An island with no items counts as complete, because TrueForAll is true on an empty list.
        /// </summary>
        public bool CheckIslandCompletion() => PlayerIsland.Items.TrueForAll(item => item.Level == MAX_ITEM_LEVEL && !item.IsDamaged);

        /// <summary>
        /// For example, island 3 with a level-2 Farm costs 500 × 3 = 1500. A level outside 1 to 5
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static int GetItemPrice(int islandLevel, IslandItemType type, int level) => ITEM_PRICES[(int)type, level - 1] * islandLevel;
    }

    public class GameManager {
        public bool IsInit { get; private set; }
        public PlayerMetadata PlayerMetadata => JellyServiceLocator.CkmClient.LatestPlayerImage.Metadata;

        public void Init(GameServer server) {
            // The services object is active, so AddComponent runs each component's Awake at once;
            // AudioManager creates its AudioSource there.
            var services = new GameObject("Services");
            JellyServiceLocator.CoroutineService = services.AddComponent<CoroutineService>();
            JellyServiceLocator.AndroidInput = services.AddComponent<AndroidInput>();
            JellyServiceLocator.AudioManager = services.AddComponent<AudioManager>();
            JellyServiceLocator.CkmClient = new CkmClient(server);
            JellyServiceLocator.MainMenuInterface = new MainMenuInterface();
            JellyServiceLocator.GameplayEventBus = new GameplayEventBus();
            JellyServiceLocator.ResourceManager = new ResourceManager();
            // Bound under ICoroutineService, the locator property's static type, which is the type
            // [Inject] properties have to declare.
            Injector.Bind(JellyServiceLocator.CoroutineService);
            Injector.Bind(new IslandShopSaleManager());
            JellyServiceLocator.CkmClient.Login();
            // The tutorial state comes from the image that Login just set; a player with no stored
            // state starts as Finished.
            TutorialManager.Instance.CurrentState = JellyServiceLocator.CkmClient.LatestPlayerImage.TutorialState ?? TutorialManager.TutorialState.Finished;
            IsInit = true;
        }
    }

    public class TutorialManager {
        public enum TutorialState { Finished, BeforeShopOpened, BeforeFirstItemBought }

        public static TutorialManager Instance { get; } = new TutorialManager();

        public TutorialState CurrentState { get; set; }
        public bool ShowShop { get; set; } = true;
        public bool InTutorial => CurrentState != TutorialState.Finished;
        public bool ShowFakeShop => InTutorial;

        /// <summary>
        /// The tutorial moves forward one step at a time: opening the shop moves BeforeShopOpened
        /// to BeforeFirstItemBought, and pressing an item then moves it to Finished. Calls in any
        /// other state change nothing.
        /// </summary>
        public void OnShopOpenStateChange(bool open) {
            if (open && CurrentState == TutorialState.BeforeShopOpened)
                CurrentState = TutorialState.BeforeFirstItemBought;
        }

        public void OnShopItemPressed() {
            if (CurrentState == TutorialState.BeforeFirstItemBought)
                CurrentState = TutorialState.Finished;
        }
    }

    /// <summary>
    /// Records only the last value passed to each setter.
    /// </summary>
    public static class AnalyticsManager {
        public static string ExpectedCashSpentInSale { get; private set; }
        public static int IslandShopItemSaleIndex { get; private set; }
        public static bool IslandShopItemSale { get; private set; }
        public static int IslandShopItemSaleTimer { get; private set; }

        public static void SetExpectedCashSpentInSale(string saleId) => ExpectedCashSpentInSale = saleId;
        public static void SetIslandShopItemSaleIndex(int itemLevel) => IslandShopItemSaleIndex = itemLevel;
        public static void SetIslandShopItemSale(bool isOnSale) => IslandShopItemSale = isOnSale;
        public static void SetIslandShopItemSaleTimer(int remainingSeconds) => IslandShopItemSaleTimer = remainingSeconds;
    }

    public class FinishIslandView {
        public bool IsVisible { get; internal set; }
    }

    public class GUIManager {
        public FinishIslandView FinishedIsland { get; } = new FinishIslandView();
        public void ShowFinishIsland() => FinishedIsland.IsVisible = true;
        public void HideFinishIsland() => FinishedIsland.IsVisible = false;
    }

    public class IslandNameView {
        public bool IsOpen { get; private set; }
        public string IslandName { get; private set; }

        public void Hide() => IsOpen = false;

        /// <summary>
        /// Sets its fields and finishes on its first step, so a coroutine that yields it continues
        /// without waiting.
        /// </summary>
        public IEnumerator Show(PlayerMetadata metadata) {
            IslandName = metadata.IslandName;
            IsOpen = true;
            yield break;
        }
    }

    public class TransitionManager {
        public enum TransitionState { MyIslandView }

        public TransitionState CurrentState { get; set; }
        public bool IsTransitioning { get; set; }
    }

    public class FinishIslandTreasure {
        public bool IsPlaying { get; set; }
    }

    public interface IWheel {
        event Action<WheelSegmentEconomy> OnFinishSpin;
        WheelButton WheelButton { get; }
    }

    public class Wheel : IWheel {
        public event Action<WheelSegmentEconomy> OnFinishSpin;
        public WheelButton WheelButton { get; } = new WheelButton();

        public void Spin() => WheelButton.IsSpinning = true;

        public void FinishSpin(WheelSegmentEconomy result) {
            WheelButton.IsSpinning = false;
            OnFinishSpin.SafeInvoke(result);
        }
    }

    public class WheelButton {
        public bool IsSpinning { get; set; }
    }

    public class SlotMachine {
        public event Action OnFinishSpin;
        public bool IsSpinning { get; private set; }

        public void Spin() => IsSpinning = true;

        public void FinishSpin() {
            IsSpinning = false;
            OnFinishSpin.SafeInvoke();
        }
    }

    public class IslandCashCollector {
        public event Action<int> ClaimGoldSuccess;
        public void ClaimGold(int amount) => ClaimGoldSuccess.SafeInvoke(amount);
    }

    public class AudioManager : MonoBehaviour {
        public enum SoundFXType { UIClick }

        /// <summary>
        /// One clip is created for each SoundFXType value, named after it, when the manager is
        /// created.
        /// </summary>
        private readonly Dictionary<SoundFXType, AudioClip> _clips =
            Enum.GetValues<SoundFXType>().ToDictionary(fx => fx, fx => new AudioClip { name = fx.ToString() });
        private AudioSource _audioSource;

        void Awake() {
            _audioSource = gameObject.AddComponent<AudioSource>();
        }

        /// <summary>
        /// Needs Awake to have run; before that _audioSource is null.
        /// </summary>
        public void PlayFX(SoundFXType fx) => _audioSource.PlayOneShot(_clips[fx]);
    }

    public class GameplayEventBus {
        public event Action<int> AvailableShopItemsCountChanged;
        public void ReportAvailableShopItemsCountChanged(int count) => AvailableShopItemsCountChanged.SafeInvoke(count);
    }

    public class ResourceManager {
        private const int ATLAS_SIZE = 640;
        private const int GRID = 5;

        /// <summary>
        /// Waits one frame, then builds 25 sprite definitions over a 5×5 grid of UVs: the column is
        /// set by level and the row by type. For example, House level 3 spans u from 0.4 to 0.6 and
        /// v from 0.2 to 0.4. The UVs run bottom-left, bottom-right, top-left, top-right.
        /// </summary>
        public IEnumerator GetIslandData<T>(int islandLevel, Action<T> onLoaded) where T : IslandBundlePackage, new() {
            yield return null;
            var definitions = new List<tk2dSpriteDefinition>();
            foreach (var type in Enum.GetValues<IslandItemType>())
                for (int level = 1; level <= GRID; level++) {
                    float left = (level - 1f) / GRID, bottom = (float)type / GRID, right = left + 1f / GRID, top = bottom + 1f / GRID;
                    definitions.Add(new tk2dSpriteDefinition {
                        name = ItemContainerBase.GetItemName(type, level, false),
                        flipped = tk2dSpriteDefinition.FlipMode.None,
                        uvs = new[] { new Vector2(left, bottom), new Vector2(right, bottom), new Vector2(left, top), new Vector2(right, top) },
                    });
                }
            // All sprites share one 640×640 texture.
            var atlas = new tk2dSpriteCollectionData { textures = new Texture[] { new Texture2D(ATLAS_SIZE, ATLAS_SIZE) }, spriteDefinitions = definitions.ToArray() };
            onLoaded(new T { IslandItemsSprites = atlas });
        }
    }
}
