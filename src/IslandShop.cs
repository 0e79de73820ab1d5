/*
 * Runs the island shop panel. It builds a grid of IslandShopItem views, one line per item type
 * with five levels each, fills them from the player's island and cash, applies server sale offers,
 * and slides the panel in and out through Animator states. Game events feed handlers that re-run
 * UpdateShop, request sales again or change visibility: player state, island level, wheel and slot
 * spins, gold claims, side menu moves and the Android close button. InitItems must run before sale
 * data or item lookups are used, and UpdateShop calls it first. IslandShopSaleManager fetches sale
 * offers and caches the last response, so an InitItems that runs after the reply can still apply
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JellyTools;
using JellyTools.Extensions;
using PirateKings.AssetBundleManagment.IslandAssetBundlePackages;
using PirateKings.Framework.Services;
using PirateKings.GUI.MainMenu;
using PirateKings.Input;
using tk2dRuntime.TileMap;
using UnityEngine;
using UnityEngine.UI;

namespace PirateKings.Assets.Scripts.GUI.IslandShop {
    public class IslandShop : MonoBehaviour {
        #region const

        private const string HIDE_TAB_ANIMATION = "HideTab";
        private const string SHOW_TAB_ANIMATION = "ShowTab";
        private const string OPEN_SHOP_ANIMATION = "OpenShop";
        private const string CLOSE_SHOP_ANIMATION = "CloseShop";

        private readonly int[] SHOP_ITEMS_TYPE_ORDER = { 1, 2, 4, 3, 0 };

        /// <summary>
        /// Line order used instead when the tutorial's fake shop is showing at the moment InitItems
        /// runs; the choice is fixed after that.
        /// </summary>
        private readonly int[] TUTORIAL_SHOP_ITEMS_TYPE_ORDER = { 2, 0, 1, 3, 4 };

        /// <summary>
        /// Per-level size factor indexed by level minus one, so a level 1 item gets 0.82 and a
        /// level 5 item 1.35 of its base width.
        /// </summary>
        private readonly float[] SHOP_ITEMS_SCALE = { 0.82f, 0.92f, 1.05f, 1.15f, 1.35f }; 

        /// <summary>
        /// Both the number of levels per line and the number of item types UpdateShop loops over.
        /// </summary>
        private const int SHOP_LINE_ITEM_COUNT = 5;
        #endregion

        #region Dependancies

        [Inject]
        public ICoroutineService CoroutineService { get; set; }

        [Inject]
        public IslandShopSaleManager IslandShopSaleManager { get; set; }

        #endregion

        #region pups
        public Vector3 FirstItemPosition;
        public GameObject TopBar;
        [SerializeField] private LayoutGroup[] _shopLines;
        [SerializeField] private IslandShopItem _islandShopItemPtefab;
        [SerializeField] private Animator _animator;
        [SerializeField] private Image _woodBarImage;

        #endregion
        
        #region local vars
        
        /// <summary>
        /// Keyed by item type; each array holds that type's views at index level minus one. Filled
        /// once by InitItems.
        /// </summary>
        private readonly Dictionary<IslandItemType, IslandShopItem[]> _items = new Dictionary<IslandItemType, IslandShopItem[]>( SHOP_LINE_ITEM_COUNT );
        /// <summary>
        /// Levels on sale per type, stored one-based as the server sends them; replaced wholesale
        /// on each sale update and null until the first applied one.
        /// </summary>
        private Dictionary<IslandItemType,List<int>> _saleItems;

        /// <summary>
        /// Island level whose sprite collection the items show; starting at zero makes the first
        /// UpdateShop with a nonzero level load sprites.
        /// </summary>
        private int _currentLevel;
        private Vector3 _initialPosition;
        
        private bool _isInit;
        /// <summary>
        /// Cash and island seen by the last UpdateShop, used to skip an update when neither
        /// changed.
        /// </summary>
        private int _lastCashSnapshot;
        private PlayerIsland _latestIslandImage;
        /// <summary>
        /// Set when UpdateShop ran while the slot machine or the wheel was spinning, so the item
        /// count report waits for OnFinishSlotSpin or OnFinishSpin.
        /// </summary>
        private bool _needUpdateAfterSlotSpin;

        private bool _needUpdateAfterSpin;

        private InputLockObject _shopIslandShowInputLock;

        #endregion
        
        #region propertis
        public float SlideBarTime = 0.5f;
        public Easing.EaseType SliderBarEase = Easing.EaseType.EaseInOutQuad;
        /// <summary>
        /// How many Current or Damaged items the player could pay for at full price after the last
        /// UpdateShop.
        /// </summary>
        public int NotificationCount { get; private set; }        
        public bool IsTabShowing { get; private set; }
        public bool IsOpen { get; private set; }
        #endregion
        
        #region MonoBehaviour functions

		void Awake() {
            // Kept so Start can park the panel 100 units below where it was placed.
            _initialPosition = transform.localPosition;
            // Subscribed whether or not GameManager is initialised, unlike the handlers in Start.
            JellyServiceLocator.AndroidInput.OnCloseMenu += GotCloseEvent;
		}
		
		// Use this for initialization
		void Start () {
            // All game-event subscriptions depend on GameManager being initialised at Start; if it
            // isn't, none are made and the panel stays where it was placed.
            if (JellySingletonHolder<GameManager, GameManager>.Instance.IsInit) {
                JellyServiceLocator.CkmClient.OnPlayerStateChanged += UpdateShopCurrent;
                JellySingletonHolder<IWheel, Wheel>.Instance.OnFinishSpin += OnFinishSpin;
                JellySingletonHolder<SlotMachine, SlotMachine>.Instance.OnFinishSpin += OnFinishSlotSpin;
                JellySingletonHolder<IslandCashCollector, IslandCashCollector>.Instance.ClaimGoldSuccess += OnClaimGoldSuccess;
                SubscribeToIslandChange( );
                SubscribeToMainMenuEvents();

                transform.localPosition = _initialPosition + Vector3.down*100;
            }
		}

	    /// <summary>
	    /// Runs after injection, so IslandShopSaleManager is set; removing before adding keeps a
	    /// single handler if this runs again.
	    /// </summary>
	    [PostConstruct]
	    public void SubscribeToSaleDataUpdates()
	    {
            IslandShopSaleManager.SaleDataUpdated -= OnSaleDataUpdated;
	        IslandShopSaleManager.SaleDataUpdated += OnSaleDataUpdated;
	    }

	    /// <summary>
	    /// Requests sale offers right away; a reply that arrives before InitItems is dropped by
	    /// OnSaleDataUpdated and replayed from the cached SaleData by InitItems.
	    /// </summary>
	    [PostConstruct]
	    public void GetSaleData()
	    {
	        IslandShopSaleManager.GetSaleData();
	    }

	    /// <summary>
	    /// Detaches every handler added in Awake, Start and the subscribe helpers, including the
	    /// two menu events that share a handler with another.
	    /// </summary>
	    void OnDestroy()
	    {
            UnSubscribeFromSaleDataUpdates();
            JellyServiceLocator.AndroidInput.OnCloseMenu -= GotCloseEvent;
            JellyServiceLocator.CkmClient.OnPlayerStateChanged -= UpdateShopCurrent;
            JellyServiceLocator.CkmClient.OnPlayerIslandLevelChanged -= OnPlayerIslandLevelChanged;
            JellySingletonHolder<IWheel, Wheel>.Instance.OnFinishSpin -= OnFinishSpin;
            JellySingletonHolder<SlotMachine, SlotMachine>.Instance.OnFinishSpin -= OnFinishSlotSpin;
            JellySingletonHolder<IslandCashCollector, IslandCashCollector>.Instance.ClaimGoldSuccess -= OnClaimGoldSuccess;
            JellyServiceLocator.MainMenuInterface.SideMenuOpenStart -= SideMainMenuOpenStart;
            JellyServiceLocator.MainMenuInterface.SideMenuCloseStart -= SideMainMenuCloseStart;
            JellyServiceLocator.MainMenuInterface.SideMenuClosed -= SideMainMenuCloseStart;
            JellyServiceLocator.MainMenuInterface.SideMenuOpened -= SideMainMenuOpenStart;
	    }


	    void UnSubscribeFromSaleDataUpdates()
	    {
            IslandShopSaleManager.SaleDataUpdated -= OnSaleDataUpdated;
	    }

        #endregion

        private void SubscribeToIslandChange( ) {
			JellyServiceLocator.CkmClient.OnPlayerIslandLevelChanged -= OnPlayerIslandLevelChanged;
			JellyServiceLocator.CkmClient.OnPlayerIslandLevelChanged += OnPlayerIslandLevelChanged;
        }
		
        /// <summary>
        /// A new island level means new sale offers, so they are requested again; the arguments are
        /// unused.
        /// </summary>
        private void OnPlayerIslandLevelChanged( PlayerIsland island, WheelEconomy economy ) {
            IslandShopSaleManager.GetSaleData();
        }

	    /// <summary>
	    /// Analytics get the sale id even when the response is then ignored.
	    /// </summary>
	    void OnSaleDataUpdated(PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses.GetIslandShopSaleItemsResponse response) {
	        AnalyticsManager.SetExpectedCashSpentInSale(response.SaleId);
	        if(!response.IsValid || response.Items.IsNullOrEmpty() || !_isInit)
	            return;

            _saleItems = new Dictionary<IslandItemType, List<int>>();
            foreach (var item in response.Items)
            {
                AnalyticsManager.SetIslandShopItemSaleIndex(item.ItemLevel);
                // The server sends the type as an enum name; a name that matches no IslandItemType
                // makes Enum.Parse throw and ends the loop.
                IslandItemType type = (IslandItemType)Enum.Parse(typeof (IslandItemType), item.ItemType);
                // ItemLevel is one-based, so level 1 maps to index 0; a level outside 1 to 5
                // throws.
                IslandShopItem shopItem = _items[type][item.ItemLevel - 1];
                shopItem.SetSale(item.Price, item.RemainingTime, item.SaleDuration);
                if(!_saleItems.ContainsKey(type))
                    _saleItems[type] = new List<int>();
                _saleItems[type].Add(item.ItemLevel);
            }
	    }

	    /// <summary>
	    /// Also handles SideMenuOpened; hides the tab only while the player's own island is on
	    /// screen.
	    /// </summary>
	    void SideMainMenuOpenStart(MainMenuStateType mainMenuStateType) {
            if (JellySingletonHolder<TransitionManager, TransitionManager>.Instance.CurrentState == TransitionManager.TransitionState.MyIslandView)
                StartCoroutine(SetIslandShopVisibility(false));
	    }

	    /// <summary>
	    /// Also handles SideMenuClosed; the tab comes back only in the island view, with no
	    /// island-finish treasure playing, and only when the menu closed to ClosedClean.
	    /// </summary>
	    void SideMainMenuCloseStart(MainMenuStateType mainMenuStateType) {
	        TransitionManager.TransitionState currentState = JellySingletonHolder<TransitionManager, TransitionManager>.Instance.CurrentState;
            if (currentState == TransitionManager.TransitionState.MyIslandView &&
                !JellySingletonHolder<FinishIslandTreasure, FinishIslandTreasure>.Instance.IsPlaying &&
                mainMenuStateType == MainMenuStateType.ClosedClean)
                StartCoroutine(SetIslandShopVisibility(true));
	    }

	    /// <summary>
	    /// Back-button handler: returning false leaves the event unhandled, which happens when the
	    /// shop is closed or the tutorial waits for the first purchase.
	    /// </summary>
	    bool GotCloseEvent() {
            if (!IsOpen || TutorialManager.Instance.CurrentState == TutorialManager.TutorialState.BeforeFirstItemBought)
                return false;

            StartCoroutine(WaitSlideClose());
            return true;
	    }

		/// <summary>
		/// Passed as the start callback of the open and close animations, so IsOpen flips a frame
		/// after the clip begins. Opening hides the finished-island panel and the island name;
		/// closing shows one of them again unless a transition or draggable menu is up.
		/// </summary>
		public void OnSlideComplete( bool isShopOpen ) {
            TutorialManager.Instance.OnShopOpenStateChange(isShopOpen);

            IsOpen = isShopOpen;
			if( isShopOpen ) {
                if (JellySingletonHolder<GUIManager, GUIManager>.Instance.FinishedIsland.IsVisible)
                    JellySingletonHolder<GUIManager, GUIManager>.Instance.HideFinishIsland();

                if (JellySingletonHolder<IslandNameView, IslandNameView>.Instance.IsOpen)
                    JellySingletonHolder<IslandNameView, IslandNameView>.Instance.Hide();
			}
			else {
                bool canShowIndicator = !JellySingletonHolder<TransitionManager, TransitionManager>.Instance.IsTransitioning &&
					!JellyServiceLocator.MainMenuInterface.IsDraggableUiOpen;

                if(canShowIndicator) {
                    if (JellySingletonHolder<IslandManager, IslandManager>.Instance.CheckIslandCompletion( ))
                        JellySingletonHolder<GUIManager, GUIManager>.Instance.ShowFinishIsland();
                    else
                        StartCoroutine(JellySingletonHolder<IslandNameView, IslandNameView>.Instance.Show(JellySingletonHolder<GameManager, GameManager>.Instance.PlayerMetadata));
                }
			}

            // During the tutorial an open shop ignores taps on the wood bar until the first item
            // is bought, so it cannot be closed before that step.
            if(isShopOpen && TutorialManager.Instance.InTutorial) {
                _woodBarImage.raycastTarget = TutorialManager.Instance.CurrentState != TutorialManager.TutorialState.BeforeFirstItemBought;
            }
		}

	    /// <summary>
	    /// Removing before adding keeps one handler per event if called twice; the Closed and
	    /// Opened events reuse the start handlers.
	    /// </summary>
	    void SubscribeToMainMenuEvents() {
            JellyServiceLocator.MainMenuInterface.SideMenuOpenStart -= SideMainMenuOpenStart;
			JellyServiceLocator.MainMenuInterface.SideMenuCloseStart -= SideMainMenuCloseStart;

			JellyServiceLocator.MainMenuInterface.SideMenuClosed -= SideMainMenuCloseStart;
			JellyServiceLocator.MainMenuInterface.SideMenuOpened -= SideMainMenuOpenStart;

            JellyServiceLocator.MainMenuInterface.SideMenuOpenStart += SideMainMenuOpenStart;
			JellyServiceLocator.MainMenuInterface.SideMenuCloseStart += SideMainMenuCloseStart;

            JellyServiceLocator.MainMenuInterface.SideMenuClosed += SideMainMenuCloseStart;
			JellyServiceLocator.MainMenuInterface.SideMenuOpened += SideMainMenuOpenStart;
	    }
        
	    /// <summary>
	    /// Re-sends the last NotificationCount without recounting.
	    /// </summary>
	    void OnClaimGoldSuccess( int amount ) {
            JellyServiceLocator.GameplayEventBus.ReportAvailableShopItemsCountChanged(NotificationCount);
	    }

	    /// <summary>
	    /// Sends the count that UpdateShop held back while the wheel was spinning.
	    /// </summary>
	    void OnFinishSpin( WheelSegmentEconomy resultEconomy ) {
	        if (_needUpdateAfterSpin)
	            JellyServiceLocator.GameplayEventBus.ReportAvailableShopItemsCountChanged(NotificationCount);
	    }
	    
	    void OnFinishSlotSpin() {
	        if (_needUpdateAfterSlotSpin)
	            JellyServiceLocator.GameplayEventBus.ReportAvailableShopItemsCountChanged(NotificationCount);
	    }

	    /// <summary>
	    /// Re-runs UpdateShop on the last island with only Current and Damaged items refreshed, on
	    /// the coroutine service rather than this component.
	    /// </summary>
	    void UpdateShopCurrent(Player player) {
	        JellyServiceLocator.CoroutineService.StartCoroutine(UpdateShop(_latestIslandImage, true));
	    }

        #region slide handling

        /// <summary>
        /// When show is true but the tutorial keeps the shop hidden, the hide path runs instead.
        /// </summary>
        public IEnumerator SetIslandShopVisibility( bool show ) {
            if (show && TutorialManager.Instance.ShowShop) {
                // don't allow the shop to appear, if it's done
                if (JellySingletonHolder<IslandManager, IslandManager>.Instance.DidFinishMaxIsland)
                    yield break;

                // Touches turn on only after the tab animation has run its full length, so the bar
                // can't be tapped mid-slide.
                yield return PlayAnimation(SHOW_TAB_ANIMATION);
                IsTabShowing = true;
                _woodBarImage.raycastTarget = true;
            } else {
                // Touches are cut first so the bar can't be tapped while hiding.
                _woodBarImage.raycastTarget = false;

                // Animations play only on an active object; the flags below are cleared either
                // way, and OnSlideComplete(false) runs even if the shop was already closed.
                if (gameObject.activeSelf) {
                    if (IsOpen) yield return PlayAnimation(CLOSE_SHOP_ANIMATION, () => { IsOpen = false; });

                    if (IsTabShowing)
                        yield return PlayAnimation(HIDE_TAB_ANIMATION, () => { IsTabShowing = false; });
                }

                IsTabShowing = false;
                IsOpen = false;

                OnSlideComplete(false);
            }
        }
        
        private IEnumerator PlayAnimation(string animationName, Action onAnimationStart = null, Action onAnimationComplete = null, int layer = 0, float normalizedTime = 0) {
            // Layer 0 is checked even when another layer is played. If the clip is already
            // running, nothing plays and neither callback fires.
            var currentState = _animator.GetCurrentAnimatorStateInfo(0);
            if (currentState.IsName(animationName))
                yield break;

            _animator.Play(animationName, layer, normalizedTime);
            // Waits a frame so the animator reports the new state's length.
            yield return null;

            onAnimationStart.SafeInvoke();
            float clipLength = _animator.GetCurrentAnimatorStateInfo(layer).length;
            // The completion callback fires after one clip length rather than on an animation
            // event.
            yield return new WaitForSeconds(clipLength);

            onAnimationComplete.SafeInvoke();
        }

        #endregion
	    
        #region update items

        /// <summary>
        /// id is a zero-based index, level minus one; throws before InitItems has run.
        /// </summary>
        public IslandShopItem ReturnItem( IslandItemType itemType, int id ) {
            return _items[itemType][id];
        }

        public IEnumerator UpdateShop( PlayerIsland island, bool updateOnlyCurrent ) {
            // this == null uses Unity's destroyed-object check, so a coroutine outliving the panel
            // stops here. An unchanged island with unchanged cash is skipped.
            if(this == null || !gameObject || gameObject == null || island == null || (island.CompareTo( _latestIslandImage ) == 0 && _lastCashSnapshot == JellyServiceLocator.CkmClient.LatestPlayerImage.Cash))
                yield break;

            // init before update
            InitItems();

            _latestIslandImage = island;
            _lastCashSnapshot = JellyServiceLocator.CkmClient.LatestPlayerImage.Cash;
            bool changedSpriteCollection = false;
            tk2dSpriteCollectionData spriteCollectionData = null;
            // A new level loads that level's asset bundle and takes its item sprites, forcing a
            // full refresh because every picture changes. Otherwise spriteCollectionData stays
            // null and SetItem keeps the current images.
            if (_currentLevel != island.Level) {
                _currentLevel = island.Level;
                IslandBundlePackage bundlePackage = null;
                // Yields until the resource manager hands back the package through the callback.
                yield return JellyServiceLocator.CoroutineService.StartCoroutine(JellyServiceLocator.ResourceManager.GetIslandData<IslandBundlePackage>(_currentLevel, (package) => { bundlePackage = package; }));
                spriteCollectionData = bundlePackage.IslandItemsSprites;
                updateOnlyCurrent = false;
                changedSpriteCollection = true;
            }

            NotificationCount = 0;
            // Iterates types 0 to 4 by value, not by line order, so _items needs a key for each,
            // which InitItems gives when there are five lines.
            for (int i = 0; i < SHOP_LINE_ITEM_COUNT; i++) {
                var itemType = (IslandItemType)i;

                for (int j = 0; j < SHOP_LINE_ITEM_COUNT; j++) {
                    var item = _items[itemType][j];
                    if( item == null )
                        continue;

                    int level = j + 1;
                    IslandItem itemData = island[ itemType ];
                    if( itemData == null ) 
                        continue;

                    IslandShopItemState state;
                    // State rule, e.g. owned level 2 not damaged: levels 1 and 2 Owned, 3 Current,
                    // 4 and 5 Locked. Damaged at level 2: level 1 Owned, 2 Damaged, 3 to 5 Locked.
                    // At level 0, level 1 is Current even if damaged. In the fake tutorial shop
                    // every type but Ships is Locked.
                    if (TutorialManager.Instance.ShowFakeShop && (itemType != IslandItemType.Ships)) {
                        state = IslandShopItemState.Locked;
                    } else if( itemData.Level >= level ) {
                        if( itemData.Level == level && itemData.IsDamaged )
                            state = IslandShopItemState.Damaged;
                        else
                            state = IslandShopItemState.Owned;
                    }
                    else if( (!itemData.IsDamaged && level == itemData.Level + 1) || (itemData.Level == 0 && level == 1) )
                        state = IslandShopItemState.Current;
                    else
                        state = IslandShopItemState.Locked;

                    // A partial refresh skips Owned and Locked items, but every Current and
                    // Damaged item still reaches the count below, so NotificationCount is complete
                    // either way.
                    if(updateOnlyCurrent && state != IslandShopItemState.Current && state != IslandShopItemState.Damaged)
                        continue;

                    // Priced by island level as well as item level; the count compares this full
                    // price, before SetItem halves it for a repair.
                    var price = IslandManager.GetItemPrice( island.Level, itemType, level);
                    item.SetItem( itemType, level, state, price, SHOP_ITEMS_SCALE[ j ], spriteCollectionData );
                    if(state == IslandShopItemState.Current || state == IslandShopItemState.Damaged)
                    {
                        if(price <= JellyServiceLocator.CkmClient.LatestPlayerImage.Cash)
                            NotificationCount++;
                    }
                }
            }

            // While either game is spinning the report waits for its finish event; the count
            // itself is already final.
            _needUpdateAfterSpin = JellySingletonHolder<IWheel, Wheel>.Instance.WheelButton.IsSpinning;
            _needUpdateAfterSlotSpin = JellySingletonHolder<SlotMachine, SlotMachine>.Instance.IsSpinning;

            if (!_needUpdateAfterSpin && !_needUpdateAfterSlotSpin)
                JellyServiceLocator.GameplayEventBus.ReportAvailableShopItemsCountChanged(NotificationCount);

            // Frees the previous level's sprites once the new collection is in use.
            if (changedSpriteCollection) Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// -1 means UpdateShop has not yet seen an island.
        /// </summary>
        public int GetItemBalance( ) {
            if(_latestIslandImage != null)
                return _latestIslandImage.GetItemBalance( );
            return - 1;
        }

        /// <summary>
        /// Runs once and builds five item views per shop line.
        /// </summary>
        public void InitItems() {
            if(_isInit)
                return;

            for( int i = 0; i < _shopLines.Length; i++ ) {
                var itemType = (IslandItemType)(TutorialManager.Instance.ShowFakeShop ? TUTORIAL_SHOP_ITEMS_TYPE_ORDER[i] : SHOP_ITEMS_TYPE_ORDER[i]);
                _items.Add( itemType, new IslandShopItem[ SHOP_LINE_ITEM_COUNT ] );
                for( int j = 0; j < SHOP_LINE_ITEM_COUNT; j++ ) {
                    var instance = Instantiate( _islandShopItemPtefab );
                    // false keeps the prefab's local layout values instead of its world position.
                    instance.transform.SetParent( _shopLines[i].transform, false );
                    _items[ itemType ][ j ] = instance;
                }
            }
            _isInit = true;

            // Applies sale offers that arrived before the items existed.
            if(IslandShopSaleManager.SaleData != null)
                OnSaleDataUpdated(IslandShopSaleManager.SaleData);
        }

        #endregion
        
        #region top bar
        /// <summary>
        /// The sequence runs on the coroutine service; the open animation it starts runs on this
        /// component.
        /// </summary>
        public void SlideOpen()
        {
            CoroutineService.StartCoroutine(SlideOpenInternal());
        }

        private IEnumerator SlideOpenInternal()
        {
            // The open animation starts only after the tab show sequence has ended.
            yield return SetIslandShopVisibility(true);
            StartCoroutine(PlayAnimation(OPEN_SHOP_ANIMATION, () => OnSlideComplete(true)));
        }
        
		public IEnumerator WaitSlideClose() {
            if(IsOpen) {
                yield return PlayAnimation(CLOSE_SHOP_ANIMATION, () => OnSlideComplete(false));
            }
        }

        public void EnableTouch() {
            _woodBarImage.raycastTarget = true;
        }

        /// <summary>
        /// Chooses between the two animations by IsOpen.
        /// </summary>
        public void TopBarClicked( ) {
            JellyServiceLocator.AudioManager.PlayFX(AudioManager.SoundFXType.UIClick);
            if (IsOpen)
                StartCoroutine(PlayAnimation(CLOSE_SHOP_ANIMATION, () => OnSlideComplete(false)));
            else
                StartCoroutine(PlayAnimation(OPEN_SHOP_ANIMATION, () => OnSlideComplete(true)));
        }
		
		#endregion

        #region Utils functions 
        /// <summary>
        /// level is zero-based here while stored levels are one-based, so level 0 asks about level
        /// 1.
        /// </summary>
        public bool IsItemOnSale(IslandItemType type, int level) {
            if (_saleItems == null)
                return false;

            if(!_saleItems.ContainsKey(type))
                return false;

            return _saleItems[type].Contains(level + 1);
        }
        #endregion
    }

    public class IslandShopSaleItem
    {
        public string ItemType;
        public int ItemLevel;
        public int Price;
        public int RemainingTime;
        public int SaleDuration;
    }

    /// <summary>
    /// Keeps the last sale response so a listener that subscribes late can still read SaleData.
    /// </summary>
    public class IslandShopSaleManager
    {
        public event Action<PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses.GetIslandShopSaleItemsResponse> SaleDataUpdated;
        public PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses.GetIslandShopSaleItemsResponse SaleData { get; private set; }

        public void GetSaleData()
        {
            // Asynchronous: the reply arrives through OnGetIslandShopSaleItemsResponse.
            JellyServiceLocator.CkmClient.GetIslandShopSaleItems(OnGetIslandShopSaleItemsResponse);
        }

        void OnGetIslandShopSaleItemsResponse(PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses.GetIslandShopSaleItemsResponse response)
        {
            // Cached before the event, so handlers and later readers see the same response.
            SaleData = response;
            SaleDataUpdated.SafeInvoke(response);
        }
    }

    public enum IslandShopItemState { Locked, Current, Owned, Damaged }
}
