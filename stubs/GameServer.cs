// Stand-in for the game's server, which is not in this project: it holds the player's state and the
// current island sale, made from the JSON text of that state, and answers as the server does, each
// answer a deep copy (a new image). Its state is public: a test may change it as the server side.
using System.Text.Json;
using System.Text.Json.Serialization;
using PirateKings;
using PirateKings.Assets.Scripts.Web_Service.ServerObjects.Responses;

public class GameServer {
    private const int MAX_ITEM_LEVEL = 5;
    private static readonly JsonSerializerOptions OPTIONS = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

    public GameServer(string json) {
        var state = JsonDocument.Parse(json).RootElement;
        Player = state.GetProperty("Player").Deserialize<Player>(OPTIONS);
        Sale = state.TryGetProperty("Sale", out var sale) ? sale.Deserialize<GetIslandShopSaleItemsResponse>(OPTIONS) : new GetIslandShopSaleItemsResponse();
    }

    public Player Player { get; set; }
    public GetIslandShopSaleItemsResponse Sale { get; set; }

    public Player GetPlayer() => Copy(Player);

    public GetIslandShopSaleItemsResponse GetIslandShopSaleItems() => Copy(Sale);

    public Player BuildIslandItem(IslandItemType type, bool repair) {
        var item = Player.Island[type];
        if (item == null || item.IsDamaged != repair || (!repair && item.Level >= MAX_ITEM_LEVEL))
            return GetPlayer();
        int level = repair ? item.Level : item.Level + 1;
        var sale = Sale.IsValid && !repair ? Sale.Items?.Find(saleItem => saleItem.ItemType == type.ToString() && saleItem.ItemLevel == level) : null;
        int price = sale?.Price ?? IslandManager.GetItemPrice(Player.Island.Level, type, level) / (repair ? 2 : 1);
        if (price > Player.Cash)
            return GetPlayer();
        Player.Cash -= price;
        item.Level = level;
        item.IsDamaged = false;
        return GetPlayer();
    }

    private static T Copy<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, OPTIONS), OPTIONS);
}
