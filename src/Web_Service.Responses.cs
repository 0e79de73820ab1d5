/*
 * The server's reply for the island shop sale: its id, whether it is valid, and the sale items.
 */
using System.Collections.Generic;
using PirateKings.Assets.Scripts.GUI.IslandShop;

namespace PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses {
    public class GetIslandShopSaleItemsResponse {
        public string SaleId { get; set; }
        public bool IsValid { get; set; }
        public List<IslandShopSaleItem> Items { get; set; }
    }
}
