/*
 * Carries the island item sprite atlas that ResourceManager.GetIslandData delivers.
 */
using tk2dRuntime.TileMap;

namespace PirateKings.AssetBundleManagment.IslandAssetBundlePackages {
    public class IslandBundlePackage {
        public tk2dSpriteCollectionData IslandItemsSprites { get; set; }
    }
}
