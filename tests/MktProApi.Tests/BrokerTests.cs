/*
 * Drives the app's broker endpoints under /api/fivepaisa through an in-process host and checks
 * their answers against the broker program and the database the app writes to. Each test instance
 * logs in through the callback in its constructor, which saves the access token to token.json
 * before the test body runs. The tests cover historical candles, the candle import, the scrip
 * master lookup, the market feed and live orders, and one test checks the scrip master CSV parser
 * on its own.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using MktProApi.Services;
using Newtonsoft.Json.Linq;

// token.json is one file for every test, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MktProApi.Tests
{
    // Needs both stand-ins that stubs/start runs.
    public class BrokerTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;
        /// <summary>
        /// xUnit builds a new instance for each test, so this login runs once per test; a
        /// constructor cannot await, hence the .Result below.
        /// </summary>
        private readonly HttpResponseMessage _login;

        public BrokerTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
            _client = factory.CreateClient();
            // The broker program accepts any non-empty request token, so this fixed one is enough
            // to get an access token.
            _login = _client.GetAsync("/api/fivepaisa/callback?RequestToken=test-request-token").Result;
        }

        /// <summary>
        /// Fails the test with the answer's body as the message on any non-success status, so a
        /// broker or database error shows in the test output.
        /// </summary>
        private async Task<string> Get(string path)
        {
            var response = await _client.GetAsync("/api/fivepaisa/" + path);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, text);
            return text;
        }

        [Fact]
        public async Task Callback_ExchangesTheRequestTokenAndSavesTheAccessToken()
        {
            var answer = JObject.Parse(await _login.Content.ReadAsStringAsync());

            Assert.Equal(HttpStatusCode.OK, _login.StatusCode);
            Assert.Equal("Authenticated Successfully", (string)answer["message"]!);
            Assert.Equal("test-request-token", (string)answer["data"]!);
            Assert.False(string.IsNullOrEmpty((string)JObject.Parse(File.ReadAllText("token.json"))["Token"]!));
        }

        [Fact]
        public async Task Historical_GivesTheBrokersCandlesAfterLoginOnly()
        {
            // 2026-12-10 and 2026-12-11 are a Thursday and a Friday; 09:15 to 15:30 is 375
            // minutes, or 25 bars of 15 minutes, so two days give 50.
            var json = JObject.Parse(await Get("historical?scriptCode=1660&exchange=NSE&timeframe=15m&fromDate=2026-12-10&toDate=2026-12-11"));
            var candles = (JArray)json["data"]!["candles"]!;

            // Two weekdays of 15-minute candles from 09:15 to 15:30.
            Assert.Equal(50, candles.Count);
            Assert.Equal(new DateTime(2026, 12, 10, 9, 15, 0), (DateTime)candles[0][0]!);

            // The fresh factory builds a second app whose singleton broker service holds no token
            // in memory, and with the file deleted the call is expected to fail with the service's
            // message. Later tests still work because their constructors log in again.
            File.Delete("token.json");
            using var fresh = new WebApplicationFactory<Program>();
            var response = await fresh.CreateClient().GetAsync("/api/fivepaisa/historical?scriptCode=1660&exchange=NSE&timeframe=15m&fromDate=2026-12-10&toDate=2026-12-11");
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
            Assert.Contains("Access Token is missing. Please login first.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task Import_StoresYesterdaysAndTodaysCandlesOnce()
        {
            var today = DateTime.Today;
            // Asks the broker for the same two days the import asks for, so the expected count
            // follows the broker's weekend rule: 750 rows on two weekdays, 375 on a Saturday or a
            // Monday and none on a Sunday.
            var broker = (JArray)JObject.Parse(await Get($"historical?scriptCode=2885&exchange=NSE&timeframe=1m&fromDate={today.AddDays(-1):yyyy-MM-dd}&toDate={today:yyyy-MM-dd}"))["data"]!["candles"]!;
            // From midnight yesterday up to midnight tomorrow, which takes in every candle of both
            // days.
            var range = new { from = today.AddDays(-1), to = today.AddDays(1) };

            Assert.Equal("Import started", await Get("import?scriptCode=2885&exchange=NSE"));
            Assert.Equal("Import started", await Get("import?scriptCode=2885&exchange=NSE"));

            // The broker's candles, stored once however often the import runs (none on a weekend).
            Assert.Equal(broker.Count, await DemoOrderTests.Query<int>(_factory,
                "select count(*) from tbl_Candle where ScripCode = 2885 and Exchange = 'NSE' and Timestamp >= @from and Timestamp < @to", range));
            if (broker.Count > 0)
            {
                var first = await DemoOrderTests.Query<(decimal Open, decimal High, decimal Low, decimal Close)>(_factory,
                    "select Open, High, Low, Close from tbl_Candle where ScripCode = 2885 and Exchange = 'NSE' and Timestamp = @at",
                    new { at = (DateTime)broker[0][0]! });
                // Both sides are read as decimals, so the stored prices must match the broker's
                // two-place prices.
                Assert.Equal(((decimal)broker[0][1]!, (decimal)broker[0][2]!, (decimal)broker[0][3]!, (decimal)broker[0][4]!), first);
            }
        }

        [Fact]
        public async Task Script_FindsTheOptionInTheScripMaster()
        {
            Assert.Equal("Script Code : 35003", await Get("script"));
        }

        [Fact]
        public async Task MarketFeed_GivesTheInstrumentsFeed()
        {
            var feed = JObject.Parse(await Get("marketfeed?scriptCode=1660&exchange=N&exchangeType=C&expiryDate="));
            var data = (JObject)feed["body"]!["Data"]![0]!;

            Assert.Equal(1660, (int)data["Token"]!);
            // The feed's LastRate is the close of the day's bar from 09:15, which lies within that
            // bar's low and high.
            Assert.InRange((double)data["LastRate"]!, (double)data["Low"]!, (double)data["High"]!);
        }

        private Task<int> Actions(string remoteOrderID, string actionType) =>
            DemoOrderTests.Query<int>(_factory, "select count(*) from tbl_OrderAction where RemoteOrderID = @remoteOrderID and ActionType = @actionType and OrderMode = 'LIVE'",
                new { remoteOrderID, actionType });

        [Fact]
        public async Task LiveOrders_GoToTheBrokerAndAreRecorded()
        {
            var placed = await DemoOrderTests.Post(_client, "placeorder", DemoOrderTests.Order("LIVE"));
            var remoteOrderID = (string)placed["remoteOrderID"]!;
            Assert.Equal("Order placed", (string)placed["message"]!);
            Assert.Equal(1, await Actions(remoteOrderID, "PLACE"));

            var modified = await DemoOrderTests.Post(_client, "modifyorder", new { RemoteOrderID = remoteOrderID, OrderMode = "LIVE", Quantity = 20 });
            Assert.Equal("Modified", (string)modified["status"]!);
            Assert.Equal("Order modified", (string)modified["message"]!);
            Assert.Equal(1, await Actions(remoteOrderID, "MODIFY"));

            // Cancel is addressed by ExchOrderID, which the test reads from the stored response
            // row of the placed order.
            var exchOrderID = await DemoOrderTests.Query<string>(_factory, "select ExchOrderID from tbl_OrderResponse where RemoteOrderID = @remoteOrderID", new { remoteOrderID });
            var cancelled = await DemoOrderTests.Post(_client, "cancelorder", new { ExchOrderID = exchOrderID, OrderMode = "LIVE" });
            Assert.Equal("Order cancelled", (string)cancelled["message"]!);
            // The cancel action is expected to be stored as "Cancel", spelled unlike PLACE and
            // MODIFY.
            Assert.Equal(1, await Actions((string)cancelled["remoteOrderID"]!, "Cancel"));
            Assert.Equal("Cancelled", await DemoOrderTests.Query<string>(_factory, "select Status from tbl_OrderResponse where ExchOrderID = @exchOrderID", new { exchOrderID }));
        }

        [Fact]
        public void ParseCsv_SkipsShortLinesAndReadsExpiryAndStrike()
        {
            // The third line has four fields and is dropped; the fourth has an empty Expiry and
            // the strike "x", which the asserts below expect as null and 0.
            var records = ProcessHelper.ParseCsv(
                "Exch,ExchType,ScripCode,Name,Expiry,ScripType,StrikeRate,FullName,TickSize,LotSize,QtyLimit,Multiplier,SymbolRoot\n" +
                "N,D,35003,NIFTY CE,2026-01-27 14:30:00,CE,25100.00,NIFTY,0.05,75,1800,1,NIFTY\n" +
                "N,D,35004,too short\n" +
                "N,C,1660,ITC,,EQ,x,ITC,0.05,1,0,1,ITC\n");

            Assert.Equal(2, records.Count);
            Assert.Equal((35003, "NIFTY", "CE", 25100m, (DateTime?)new DateTime(2026, 1, 27, 14, 30, 0)),
                (records[0].ScripCode, records[0].SymbolRoot, records[0].ScriptType, records[0].StrikeRate, records[0].Expiry));
            Assert.Null(records[1].Expiry);
            Assert.Equal(0m, records[1].StrikeRate);
        }
    }
}
