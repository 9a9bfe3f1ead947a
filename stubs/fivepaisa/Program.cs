// Stand-in for the 5paisa API, which these machines can't reach. A small minimal-API program that
// answers the calls MktProApi's FivePaisaService makes, in the shapes that its callers read, and
// computes each answer from the request: issued access tokens are checked on every call but the
// scrip master, candles and feed prices come from the scrip code and the time, and orders are kept
// in memory and looked up by ExchOrderID. stubs/start runs it on 127.0.0.1:5280.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
// The broker's names as they are: head and body in lower case, their fields in Pascal case.
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
var app = builder.Build();

const string Root = "/VendorsAPI/Service1.svc/";
var tokens = new ConcurrentDictionary<string, DateTime>();
var orders = new ConcurrentDictionary<string, Order>();
var ids = new long[] { 100000, 1100000000000000 };
var steps = new Dictionary<string, TimeSpan>
{
    ["1m"] = TimeSpan.FromMinutes(1), ["5m"] = TimeSpan.FromMinutes(5), ["10m"] = TimeSpan.FromMinutes(10),
    ["15m"] = TimeSpan.FromMinutes(15), ["30m"] = TimeSpan.FromMinutes(30), ["60m"] = TimeSpan.FromMinutes(60),
    ["1d"] = TimeSpan.FromDays(1)
};

bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    return header.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) && tokens.ContainsKey(header[7..]);
}

object Head(string status, string description) => new { responseCode = "5PStub", status, statusDescription = description };

// The same scrip code and minute always give the same price.
double PriceAt(long scripCode, DateTime t)
{
    // Prices here come from a fixed formula of scrip code and time rather than from trades, as in
    // the real market feed, so repeated calls for the same minute agree.
    double basePrice = 100 + scripCode % 2000;
    double day = (t.Date - DateTime.UnixEpoch).TotalDays;
    double wave = 0.01 * Math.Sin(day * 0.7 + scripCode) + 0.004 * Math.Sin(t.TimeOfDay.TotalMinutes / 23.0 + scripCode);
    return Math.Round(basePrice * (1 + wave), 2);
}

long VolumeAt(long scripCode, DateTime t) => 1000 + (scripCode * 37 + t.DayOfYear * 101 + (long)t.TimeOfDay.TotalMinutes) * 7919 % 9000;

// One bar from start to end: open, high, low, close and volume from the prices of each minute.
(double Open, double High, double Low, double Close, long Volume) Bar(long scripCode, DateTime start, DateTime end)
{
    var minutes = Enumerable.Range(0, (int)(end - start).TotalMinutes + 1).Select(m => start.AddMinutes(m)).ToList();
    var prices = minutes.Select(t => PriceAt(scripCode, t)).ToList();
    return (prices[0], prices.Max(), prices.Min(), prices[^1], minutes.Skip(1).Sum(t => VolumeAt(scripCode, t)));
}

// One tick size of 0.05 is checked for every scrip, whereas the exchange checks each scrip's own
// tick size, as listed in the TickSize column of the scrip master.
string? Refusal(long qty, decimal price) =>
    qty <= 0 ? "Invalid quantity" :
    price < 0 || price % 0.05m != 0 ? "Price must be a multiple of the tick size 0.05" : null;

// Any non-empty request token is exchanged for a fresh access token here, while the real broker
// API only accepts a request token that its own login page issued.
app.MapPost(Root + "GetAccessToken", (JsonObject payload) =>
{
    var requestToken = (string?)payload["body"]?["RequestToken"];
    if (string.IsNullOrEmpty(requestToken))
    {
        return Results.Json(new { head = Head("1", "Failure"), body = new { Status = 1, Message = "Invalid request token" } });
    }
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = DateTime.Now;
    return Results.Json(new { head = Head("0", "Success"), body = new { AccessToken = token, Status = 0, Message = "Success" } });
});

app.MapGet("/V2/historical/{exch}/{exchType}/{scripCode:long}/{timeframe}", (HttpRequest request, long scripCode, string timeframe, DateTime from, DateTime end) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    if (!steps.TryGetValue(timeframe, out var step))
    {
        return Results.BadRequest(new { status = "error", message = "Invalid timeframe " + timeframe });
    }
    var candles = new List<object[]>();
    for (var day = from.Date; day <= end.Date; day = day.AddDays(1))
    {
        // Only Saturdays and Sundays are skipped, so exchange holidays, which have no trading and
        // no candles at the real broker, get a full day of bars here.
        if (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday) continue;
        var close = day.AddHours(15).AddMinutes(30);
        for (var t = day.AddHours(9).AddMinutes(15); t < close; t += step)
        {
            var bar = Bar(scripCode, t, t + step < close ? t + step : close);
            candles.Add(new object[] { t.ToString("yyyy-MM-ddTHH:mm:ss"), bar.Open, bar.High, bar.Low, bar.Close, bar.Volume });
        }
    }
    return Results.Json(new { status = "success", data = new { candles } });
});

app.MapPost(Root + "V1/MarketFeed", (HttpRequest request, JsonObject payload) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    var now = DateTime.Now;
    var open = now.Date.AddHours(9).AddMinutes(15);
    var last = now < open ? open : now > now.Date.AddHours(15).AddMinutes(30) ? now.Date.AddHours(15).AddMinutes(30) : now;
    var previous = now.Date.AddDays(now.DayOfWeek == DayOfWeek.Monday ? -3 : -1).AddHours(15).AddMinutes(30);
    var data = (payload["body"]?["MarketFeedData"] as JsonArray ?? new JsonArray()).Select(item =>
    {
        var scripCode = (long?)item?["ScripCode"] ?? 0;
        var bar = Bar(scripCode, open, new DateTime(last.Ticks - last.Ticks % TimeSpan.TicksPerMinute));
        var pClose = PriceAt(scripCode, previous);
        return new
        {
            Exch = (string?)item?["Exch"], ExchType = (string?)item?["ExchType"], Token = scripCode,
            LastRate = bar.Close, TotalQty = bar.Volume, High = bar.High, Low = bar.Low, PClose = pClose,
            TickDt = last, Time = (int)last.TimeOfDay.TotalSeconds, Chg = Math.Round(bar.Close - pClose, 2),
            ChgPcnt = Math.Round((bar.Close - pClose) / pClose * 100, 2), Symbol = (string?)item?["ScripData"] ?? ""
        };
    }).ToList();
    return Results.Json(new { head = Head("0", "Success"), body = new { CacheTime = 0, Data = data, Message = "Success", Status = 0, TimeStamp = now } });
});

app.MapPost(Root + "V1/PlaceOrderRequest", (HttpRequest request, JsonObject payload) =>
{
    if (!Authorized(request)) return Results.Unauthorized();
    var body = payload["body"]!;
    var order = new Order
    {
        Exch = (string?)body["Exchange"] ?? "N", ExchType = (string?)body["ExchangeType"] ?? "C",
        ScripCode = (long?)body["ScripCode"] ?? 0, Qty = (long?)body["Qty"] ?? 0, Price = (decimal?)body["Price"] ?? 0,
        StopLossPrice = (decimal?)body["StopLossPrice"] ?? 0, RemoteOrderID = (string?)body["RemoteOrderID"] ?? ""
    };
    var refusal = Refusal(order.Qty, order.Price);
    if (refusal == null)
    {
        order.BrokerOrderID = Interlocked.Increment(ref ids[0]);
        order.ExchOrderID = Interlocked.Increment(ref ids[1]).ToString();
        // Orders are kept only in memory: they never fill and are lost when this program stops,
        // unlike orders at the real broker, which reach the exchange.
        orders[order.ExchOrderID] = order;
    }
    return Results.Json(new
    {
        head = Head("0", "Success"),
        body = new
        {
            order.BrokerOrderID, order.ExchOrderID, order.RemoteOrderID, order.Exch, order.ExchType, order.ScripCode,
            Status = refusal == null ? 0 : 1, RMSResponseCode = refusal == null ? 0 : -1, Message = refusal ?? "Order placed",
            Time = "/Date(" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ")/"
        }
    });
});

// Modify and cancel find the kept order by ExchOrderID; their Status is text and Time a date-time.
IResult Change(HttpRequest request, JsonObject payload, bool cancel)
{
    if (!Authorized(request)) return Results.Unauthorized();
    var body = payload["body"]!;
    var exchOrderID = (string?)body["ExchOrderID"] ?? "";
    var remoteOrderID = (string?)body["RemoteOrderID"];
    if (!orders.TryGetValue(exchOrderID, out var order) || order.Cancelled)
    {
        var message = order == null ? "Order not found" : "Order is already cancelled";
        return Results.Json(new
        {
            head = Head("0", "Success"),
            body = new { BrokerOrderID = 0, ExchOrderID = exchOrderID, RemoteOrderID = remoteOrderID, Status = "Rejected", RMSResponseCode = -1, Message = message, Time = DateTime.Now }
        });
    }
    string? refusal = null;
    lock (order)
    {
        if (cancel)
        {
            order.Cancelled = true;
        }
        else
        {
            var qty = (long?)body["Qty"] ?? 0;
            var price = (decimal?)body["Price"] ?? 0;
            var stopLossPrice = (decimal?)body["StopLossPrice"] ?? 0;
            refusal = Refusal(qty > 0 ? qty : order.Qty, price > 0 ? price : order.Price);
            if (refusal == null)
            {
                order.Qty = qty > 0 ? qty : order.Qty;
                order.Price = price > 0 ? price : order.Price;
                order.StopLossPrice = stopLossPrice > 0 ? stopLossPrice : order.StopLossPrice;
            }
        }
    }
    return Results.Json(new
    {
        head = Head("0", "Success"),
        body = new
        {
            order.BrokerOrderID, order.ExchOrderID, RemoteOrderID = remoteOrderID, order.Exch, order.ExchType, order.ScripCode,
            Status = refusal != null ? "Rejected" : cancel ? "Cancelled" : "Modified", RMSResponseCode = refusal == null ? 0 : -1,
            Message = refusal ?? (cancel ? "Order cancelled" : "Order modified"), Time = DateTime.Now
        }
    });
}

app.MapPost(Root + "V1/ModifyOrderRequest", (HttpRequest request, JsonObject payload) => Change(request, payload, cancel: false));
app.MapPost(Root + "V1/CancelOrderRequest", (HttpRequest request, JsonObject payload) => Change(request, payload, cancel: true));

// The scrip master of a segment is the CSV file of that name beside this program.
app.MapGet(Root + "ScripMaster/segment/{segment}", (string segment) =>
{
    var file = Path.Combine(AppContext.BaseDirectory, "scripmaster-" + segment + ".csv");
    return segment.All(c => char.IsLetter(c) || c == '_') && File.Exists(file)
        ? Results.Text(File.ReadAllText(file), "text/csv")
        : Results.NotFound();
});

app.Run();

class Order
{
    public long BrokerOrderID { get; set; }
    public string ExchOrderID { get; set; } = "0";
    public string RemoteOrderID { get; set; } = "";
    public string Exch { get; set; } = "N";
    public string ExchType { get; set; } = "C";
    public long ScripCode { get; set; }
    public long Qty { get; set; }
    public decimal Price { get; set; }
    public decimal StopLossPrice { get; set; }
    public bool Cancelled { get; set; }
}
