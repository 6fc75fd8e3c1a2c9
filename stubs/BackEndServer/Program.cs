// Stand-in for the payment back end that CLS_BackEndEvlevia calls, which can't be had here. It
// keeps users, cards and moves in memory and answers POST /, where the flag key in the JSON body
// names the call. It listens where --urls says and accepts only the client key given by --ClientKey.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
// Answers keep the exact key names and casing that the client reads.
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
WebApplication app = builder.Build();

string? acceptedKey = app.Configuration["ClientKey"];
string? lastToken = null;
List<string> users = [];
Dictionary<string, Card> cards = [];
int lastAuthCode = 0;
object gate = new();

app.MapPost("/", async (HttpRequest request) => {
    JsonObject body = await JsonNode.ParseAsync(request.Body) as JsonObject ?? [];
    string Field(string name) => body[name] is JsonValue value && value.TryGetValue(out string? text) && text != ""
        ? text : throw new Refused($"{name} is empty");
    DateOnly Day(string name) => DateOnly.TryParseExact(Field(name), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateOnly day)
        ? day : throw new Refused($"{name} is not a yyyy-MM-dd date");
    lock (gate) {
        try {
            if (body.ContainsKey("keyTrans")) {
                if (Field("clientKey") != acceptedKey) throw new Refused("clientKey is not accepted");
                lastToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                return Results.Json(new { AuthorizationCode = lastToken });
            }
            if (Field("clientKey") != acceptedKey || Field("clientToken") != lastToken) throw new Refused("clientKey or clientToken is not accepted");
            if (body.ContainsKey("inRegisterPlatform")) {
                users.Add(Field("userCard"));
                return Results.Json(new { TicketMessage = "user registered", idUser = users.Count });
            }
            if (body.ContainsKey("inCardPlatform")) {
                if (!int.TryParse(Field("idUser"), out int idUser) || idUser < 1 || idUser > users.Count) throw new Refused("idUser is not registered");
                cards.TryAdd(Field("binCard"), new Card());
                return Results.Json(new { TicketMessage = "card linked" });
            }
            Card card = cards.GetValueOrDefault(Field("binCard")) ?? throw new Refused("binCard is not linked");
            DateOnly today = DateOnly.FromDateTime(DateTime.Today);
            if (body.ContainsKey("applyPay") || body.ContainsKey("reversePay")) {
                if (!decimal.TryParse(Field("Amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amount) || amount <= 0) throw new Refused("Amount is not a positive number");
                // A reversal is kept as a negative move; adding 0.00m writes every Amount with
                // decimals, so the client's DataTable gets one number type for the column.
                Move move = new(today, ++lastAuthCode, (body.ContainsKey("reversePay") ? -amount : amount) + 0.00m, Field("Description"));
                card.Balance += move.Amount;
                card.Moves.Add(move);
                return Results.Json(new { Date = today, move.Auth_Code });
            }
            if (body.ContainsKey("inCardBalance")) return Results.Json(new { Date = today, card.Balance });
            if (body.ContainsKey("cardMove")) {
                DateOnly start = Day("startDate"), end = Day("endDate");
                List<Move> moves = card.Moves.FindAll(move => move.Date >= start && move.Date <= end);
                return Results.Json(new { TicketMessage = new { json = moves.Count == 0 ? "" : JsonSerializer.Serialize(moves) } });
            }
            throw new Refused("the body names no call");
        } catch (Refused refused) {
            return Results.Json(new { ErrorMessage = refused.Message });
        }
    }
});

app.Run();

sealed class Refused(string message) : Exception(message);

sealed class Card {
    public decimal Balance;
    public List<Move> Moves = [];
}

record Move(DateOnly Date, int Auth_Code, decimal Amount, string Description);
