/*
 * Client for the game server. Every player call replaces LatestPlayerImage with the image the
 * server returns and raises OnPlayerStateChanged. OnPlayerIslandLevelChanged is raised as well
 * when the island level differs from the previous image. The sale reply is passed to its callback
 * synchronously, before the call returns.
 */
using System;
using JellyTools.Extensions;
using PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses;

namespace PirateKings.Assets.Scripts.Web_Service {
    public class CkmClient {
        private readonly GameServer _server;

        public CkmClient(GameServer server) {
            _server = server;
        }

        public Player LatestPlayerImage { get; private set; }

        public event Action<Player> OnPlayerStateChanged;
        public event Action<PlayerIsland, WheelEconomy> OnPlayerIslandLevelChanged;

        public void Login() => SetPlayerImage(_server.GetPlayer());

        public void BuildIslandItem(IslandItemType type, bool repair) => SetPlayerImage(_server.BuildIslandItem(type, repair));

        /// <summary>
        /// A null callback means the reply is dropped, although the server is still asked.
        /// </summary>
        public void GetIslandShopSaleItems(Action<GetIslandShopSaleItemsResponse> callback) => callback.SafeInvoke(_server.GetIslandShopSaleItems());

        private void SetPlayerImage(Player player) {
            var previous = LatestPlayerImage;
            LatestPlayerImage = player;
            OnPlayerStateChanged.SafeInvoke(player);
            // Login sets the first image and has no previous one, so it never raises the
            // level-changed event.
            if (previous != null && previous.Island.Level != player.Island.Level)
                OnPlayerIslandLevelChanged?.Invoke(player.Island, player.WheelEconomy);
        }
    }
}
