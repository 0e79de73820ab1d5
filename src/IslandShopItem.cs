/*
 * Shows one shop slot. It keeps the slot's state flags and price, drives Animator bools from them,
 * scales its layout width, cuts its picture out of a tk2d atlas texture as a UI sprite, and runs a
 * sale countdown. IslandShop calls SetItem on each update and SetSale when offers come in. The
 * order matters, because a sale is refused for owned or damaged items and SetItem ends the sale of
 * any item that becomes owned. Pressing the slot asks the player's island to build or repair that
 * type.
 */
using System;
using JellyTools;
using PirateKings.Input.GUI;
using TMPro;
using tk2dRuntime.TileMap;
using UnityEngine;
using UnityEngine.UI;
using PirateKings;

namespace PirateKings.Assets.Scripts.GUI.IslandShop
{
    public class IslandShopItem : MonoBehaviour
    {
        #region const
        private const string ANIMATOR_PARAM_DAMAGED = "IsDamaged";
        private const string ANIMATOR_PARAM_ENOUGH_CASH = "IsEnoughCash";
        private const string ANIMATOR_PARAM_ENABLED = "IsEnabled";
        private const string ANIMATOR_PARAM_OWNED = "IsPurchased";
        private const string ANIMATOR_PARAM_SALE = "IsOnSale";

        /// <summary>
        /// Horizontal anchor per level, index level minus one, used only for TPackerCW sprites:
        /// level 1 sits at 0.3 of the width, level 5 at 0.
        /// </summary>
        private readonly float[] ITEM_OFFSET = { .3f, .2f, .15f, .1f, 0f };
        #endregion

        #region pups

        [SerializeField] private Animator _animator;
        [SerializeField] private TextMeshProUGUI _priceTextEnabled;
        [SerializeField] private TextMeshProUGUI _priceTextDisabled;
        [SerializeField] private TextMeshProUGUI _specialText;
        [SerializeField] private Image _image;
        [SerializeField] private StopWatch _saleTimer;
        [SerializeField] private DurationClock _clock;
        [SerializeField] private GameObject _saleEnding;

        #endregion

        #region local vars
        private bool _isDamaged;
        private bool _isOwned;
        private bool _isEnabled;
        private bool _isOnSale;
        private int _price;
        /// <summary>
        /// LayoutElement minWidth read in Awake; each SetItem scales from it, so repeated calls
        /// don't compound.
        /// </summary>
        private float _initialWidth;
        #endregion

        #region propertis
        public IslandItemType IslandItemType { get; private set; }
        #endregion

        #region MonoBehaviour functions

        void Awake()
        {
            _initialWidth = gameObject.GetComponent<LayoutElement>().minWidth;
        }

        /// <summary>
        /// SetItem and SetSale skip the animator while inactive, so the flags are pushed when the
        /// slot becomes active.
        /// </summary>
        private void OnEnable()
        {
            SetAnimatorStates();
        }

        private void OnDestroy()
        {
            JellyServiceLocator.CoroutineService.EachSecond -= OnSecondPassed;
        }

        #endregion

        private void SetAnimatorStates()
        {
            _animator.SetBool(ANIMATOR_PARAM_OWNED, _isOwned);
            _animator.SetBool(ANIMATOR_PARAM_DAMAGED, _isDamaged);
            _animator.SetBool(ANIMATOR_PARAM_ENABLED, _isEnabled);
            // Compares the stored price, which may be a sale or repair price, with the player's
            // current cash.
            _animator.SetBool(ANIMATOR_PARAM_ENOUGH_CASH, _price <= JellyServiceLocator.CkmClient.LatestPlayerImage.Cash);
            _animator.SetBool(ANIMATOR_PARAM_SALE, _isOnSale);
        }

        #region image setup

        public void SetItem(IslandItemType type, int level, IslandShopItemState state, int price, float itemScale, tk2dSpriteCollectionData spriteCollectionData = null)
        {
            IslandItemType = type;
            var layout = gameObject.GetComponent<LayoutElement>();
            // e.g. base width 100 at level 3 scale 1.05 gives 105.
            layout.minWidth = _initialWidth * itemScale;
            
            _isDamaged = (state == IslandShopItemState.Damaged);
            if(_isDamaged)
            {
                // Repairs cost half with integer division: 1001 becomes 500.
                price /= 2;
                _specialText.text = "fix";
            }
            // A damaged item counts as owned, so it also loses any sale.
            _isOwned = (state == IslandShopItemState.Damaged || state == IslandShopItemState.Owned);
            _isEnabled = (state != IslandShopItemState.Locked);

            // Once owned, the sale flag is cleared for good, but an unowned item keeps its sale
            // price on later updates until the sale ends.
            // An owned item's sale also ends its timer, its per-second reports and the ending mark.
            if(_isOwned)
            {
                _isOnSale = false;
                _saleEnding.SetActive(false);
                _saleTimer.End -= OnSaleEnd;
                JellyServiceLocator.CoroutineService.EachSecond -= OnSecondPassed;
            }

            // While on sale the price set by SetSale stays; the passed price applies only once the
            // sale has ended or been cleared.
            if(!_isOnSale)
                SetItemPrice(price);

            // Only a level change passes a collection; otherwise the picture stays.
            if(spriteCollectionData != null)
                SetItemImage(type, level, spriteCollectionData, itemScale);
            
            if(gameObject.activeInHierarchy)
                SetAnimatorStates();
        }

        private void SetItemPrice(int price) {
            _price = price;
            _priceTextEnabled.text = price.ToString("N0");
            _priceTextDisabled.text = price.ToString("N0");
        }
        
        private void SetItemImage( IslandItemType type, int level, tk2dSpriteCollectionData collectionData, float itemScale )
        {
            // Looks up the sprite by its item name and uses the collection's first texture as the
            // atlas.
            var itemName = ItemContainerBase.GetItemName(type, level, false);
            tk2dSpriteDefinition sd = collectionData.GetSpriteDefinition(itemName);
            var tex = (Texture2D)collectionData.textures[ 0 ];
            // UV corner 0 times the texture size gives the pixel origin of the region.
            var rectX = sd.uvs[0].x * tex.width;
            var rectY = sd.uvs[0].y * tex.height;
            float rectWidth;
            float rectHeight;

            switch(sd.flipped)
            {
                // Unrotated region: width from corners 0 to 1, height from 1 to 2, e.g. UVs 0.25
                // to 0.5 on a 1024-wide texture give 256 pixels; bottom-centre pivot.
                case tk2dSpriteDefinition.FlipMode.None:
                    {
                        rectWidth = (sd.uvs[1].x - sd.uvs[0].x) * tex.width;
                        rectHeight = (sd.uvs[2].y - sd.uvs[1].y) * tex.height;
                        _image.transform.rotation = Quaternion.Euler(0, 0, 0);
                        _image.rectTransform.pivot = new Vector2(0.5f, 0f);
                        _image.rectTransform.anchorMin = new Vector2(0.5f, 0f);
                        _image.rectTransform.anchorMax = new Vector2(0.5f, 0f);
                        break;
                    }
                // Region stored rotated in the atlas, so width and height come from the other
                // corners and the image is turned 90 degrees around its left-middle pivot.
                case tk2dSpriteDefinition.FlipMode.Tk2d:
                    {
                        rectWidth = (sd.uvs[2].x - sd.uvs[0].x) * tex.width;
                        rectHeight = (sd.uvs[1].y - sd.uvs[0].y) * tex.height;
                        _image.rectTransform.anchorMin = new Vector2(0.5f, 0);
                        _image.rectTransform.anchorMax = new Vector2(0.5f, 0);
                        _image.rectTransform.pivot = new Vector2(0, .5f);
                        _image.transform.rotation = Quaternion.Euler(0, 0, 90);
                        break;
                    }
                // Same size reading as Tk2d but no rotation; the anchor's x shifts by level
                // through ITEM_OFFSET.
                case tk2dSpriteDefinition.FlipMode.TPackerCW:
                    {
                        rectWidth = (sd.uvs[2].x - sd.uvs[0].x) * tex.width;
                        rectHeight = (sd.uvs[1].y - sd.uvs[0].y) * tex.height;
                        _image.transform.rotation = Quaternion.Euler(0, 0, 0);
                        _image.rectTransform.pivot = new Vector2(0.5f, 0f);
                        _image.rectTransform.anchorMin = new Vector2(ITEM_OFFSET[level - 1], 0f);
                        _image.rectTransform.anchorMax = new Vector2(ITEM_OFFSET[level - 1], 0f);
                        break;
                    }
                default:
                    {
                        // Any other flip mode throws.
                        throw new ArgumentOutOfRangeException();
                    }
            }

                
            
            var rect = new Rect(rectX, rectY, rectWidth, rectHeight);
            // Sprite.Create makes a new Sprite on each call.
            _image.sprite = Sprite.Create(tex, rect, new Vector2(.5f, .5f));
            _image.transform.localScale = new Vector3(itemScale, itemScale, itemScale);
        }

        #endregion
        
        #region click functions
        
        public void OnRelease( ) {
            TutorialManager.Instance.OnShopItemPressed();
            AnalyticsManager.SetIslandShopItemSale(_isOnSale);
            // Only the type and whether this is a repair are passed; the level is left to the
            // island.
            JellySingletonHolder<IslandManager, IslandManager>.Instance.PlayerIsland.TryBuildingItem( IslandItemType, _isDamaged);
        }

        #endregion
        
        #region sale
        public void SetSale(int price, int remainingTime, int totalTime)
        {
            // When called from InitItems the slots are fresh with all flags false, so the sale
            // applies and a later SetItem clears it for owned ones.
            if(_isDamaged || _isOwned)
            {
                return;
            }

            _saleEnding.SetActive(false);
            
            _isOnSale = true;
            SetItemPrice(price);
            _saleTimer.StartTimer(remainingTime);
            // Removing before adding keeps one handler when a sale is set again.
            _saleTimer.End -= OnSaleEnd;
            _saleTimer.End += OnSaleEnd;
            JellyServiceLocator.CoroutineService.EachSecond -= OnSecondPassed;
            JellyServiceLocator.CoroutineService.EachSecond += OnSecondPassed;

            // The clock gets both remaining and total time, the stopwatch only the remaining time.
            _clock.StartTimer(remainingTime, totalTime);

            if(gameObject.activeInHierarchy)
                SetAnimatorStates();
        }

        private void OnSecondPassed()
        {
            AnalyticsManager.SetIslandShopItemSaleTimer(_saleTimer.RemainingSeconds);
        }

        private void OnSaleEnd()
        {
            // The sale price stays displayed until the next SetItem, which then applies the normal
            // price.
            _isOnSale = false;
            _saleEnding.SetActive(true);
            JellyServiceLocator.CoroutineService.EachSecond -= OnSecondPassed;
        }
        #endregion
    }
}
