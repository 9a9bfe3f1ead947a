/*
 * Places, modifies and cancels DEMO orders through the app's endpoints, then reads
 * tbl_OrderRequest and tbl_OrderResponse directly to check what the app stored. It also checks the
 * refusals of bad values and the broker date parser. The static helpers Order, Post and Query are
 * used by the broker tests as well.
 */
using System.Net;
using System.Net.Http.Json;
using Dapper;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MktProApi.Infrastructure;
using MktProApi.Lib;
using Newtonsoft.Json.Linq;

namespace MktProApi.Tests
{
    // Needs the SQL Server stand-in that stubs/start runs.
    public class DemoOrderTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;

        public DemoOrderTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
            _client = factory.CreateClient();
        }

        /// <summary>
        /// Builds a place-order body as an anonymous object: OrderType B for 10 of scrip 1660 at
        /// 420.5 with no disclosed quantity, unless the arguments say otherwise.
        /// </summary>
        internal static object Order(string mode, int quantity = 10, int disQty = 0, decimal price = 420.5m) => new
        {
            OrderMode = mode, ClientCode = "C1", Exchange = "N", ExchangeType = "C", ScripCode = 1660,
            OrderType = "B", Quantity = quantity, DisQty = disQty, Price = price, RefreshRate = "H"
        };

        /// <summary>
        /// The expected status defaults to 200. The assert carries the body text, so a mismatch
        /// shows the app's message, and the body is parsed as a JSON object whatever the status.
        /// </summary>
        internal static async Task<JObject> Post(HttpClient client, string path, object body, HttpStatusCode expected = HttpStatusCode.OK)
        {
            var response = await client.PostAsJsonAsync("/api/fivepaisa/" + path, body);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(expected == response.StatusCode, text);
            return JObject.Parse(text);
        }

        /// <summary>
        /// Takes the connection factory the app itself registered, so the query reaches the same
        /// database the app writes to; QuerySingleAsync throws unless exactly one row comes back.
        /// </summary>
        internal static async Task<T> Query<T>(WebApplicationFactory<Program> factory, string sql, object param)
        {
            using var conn = factory.Services.GetRequiredService<IDbConnectionFactory>().CreateConnection();
            return await conn.QuerySingleAsync<T>(sql, param);
        }

        private Task<string> ExchOrderID(string remoteOrderID) =>
            Query<string>(_factory, "select ExchOrderID from tbl_OrderResponse where RemoteOrderID = @remoteOrderID", new { remoteOrderID });

        private Task<string> Status(string exchOrderID) =>
            Query<string>(_factory, "select Status from tbl_OrderResponse where ExchOrderID = @exchOrderID", new { exchOrderID });

        [Fact]
        public async Task PlaceOrder_Demo_AnswersAndStoresRequestAndResponse()
        {
            var result = await Post(_client, "placeorder", Order("DEMO"));

            Assert.Equal("Success", (string)result["status"]!);
            Assert.Equal("Demo order accepted", (string)result["message"]!);
            Assert.Equal("DEMO", (string)result["orderMode"]!);
            var remoteOrderID = (string)result["remoteOrderID"]!;
            Assert.Equal(10, await Query<int>(_factory, "select Qty from tbl_OrderRequest where RemoteOrderID = @remoteOrderID", new { remoteOrderID }));
            // DEMO orders are expected to get an ExchOrderID starting with DM.
            Assert.StartsWith("DM", await ExchOrderID(remoteOrderID));
        }

        [Fact]
        public async Task ModifyOrder_Demo_WritesTheNewValuesAndMarksItModified()
        {
            var placed = await Post(_client, "placeorder", Order("DEMO"));
            var remoteOrderID = (string)placed["remoteOrderID"]!;

            // The demo order is found by RemoteOrderID; both new values are expected in
            // tbl_OrderRequest and the response row is expected to be marked Modified.
            var result = await Post(_client, "modifyorder", new { RemoteOrderID = remoteOrderID, OrderMode = "DEMO", Quantity = 25, Price = 421m });

            Assert.Equal("Demo order modified", (string)result["message"]!);
            var row = await Query<(int Qty, decimal Price)>(_factory, "select Qty, Price from tbl_OrderRequest where RemoteOrderID = @remoteOrderID", new { remoteOrderID });
            Assert.Equal((25, 421m), row);
            Assert.Equal("Modified", await Status(await ExchOrderID(remoteOrderID)));
        }

        [Fact]
        public async Task CancelOrder_Demo_AnswersCancelledAndMarksTheOrder()
        {
            var placed = await Post(_client, "placeorder", Order("DEMO"));
            var exchOrderID = await ExchOrderID((string)placed["remoteOrderID"]!);

            var result = await Post(_client, "cancelorder", new { ExchOrderID = exchOrderID, OrderMode = "DEMO" });

            Assert.Equal("Cancelled", (string)result["status"]!);
            Assert.Equal("Demo order cancelled", (string)result["message"]!);
            Assert.Equal("Cancelled", await Status(exchOrderID));
        }

        [Fact]
        public async Task OrderChecks_RefuseBadValuesWithTheirMessage()
        {
            // The app is expected to answer each refusal with status 500 and the reason in the
            // message field.
            async Task Refused(string path, object body, string message)
            {
                var answer = await Post(_client, path, body, HttpStatusCode.InternalServerError);
                Assert.Equal(message, (string)answer["message"]!);
            }

            await Refused("placeorder", Order("DEMO", quantity: 0), "Invalid quantity");
            await Refused("placeorder", Order("DEMO", price: 0), "Price required for order");
            // A quantity of 5 with a disclosed quantity of 8 is refused, and the message text is
            // asserted as the app sends it.
            await Refused("placeorder", Order("DEMO", quantity: 5, disQty: 8), "Quantity must be less then Disclosed Quantity");

            var placed = await Post(_client, "placeorder", Order("DEMO"));
            // The modify body carries no OrderMode, and the same disclosed-quantity check still
            // refuses it.
            await Refused("modifyorder", new { RemoteOrderID = (string)placed["remoteOrderID"]!, Quantity = 5, DisQty = 8 },
                "Quantity must be less then Disclosed Quantity");

            await Refused("cancelorder", new { ExchOrderID = "", OrderMode = "DEMO" }, "Invalid Exchange ID");
        }

        [Fact]
        public void ParseCustomDate_TakesOnlyTheBrokersForm()
        {
            // 1769505300000 ms after the Unix epoch is 26 days, 9 hours and 15 minutes after
            // 2026-01-01 00:00 UTC, that is 2026-01-27 09:15 UTC.
            Assert.Equal(new DateTime(2026, 1, 27, 9, 15, 0, DateTimeKind.Utc), DataHelper.ParseCustomDate("/Date(1769505300000)/"));
            // DateTime.UtcNow.ToString() gives ordinary culture date text, which the parser is
            // expected to reject.
            Assert.Throws<FormatException>(() => DataHelper.ParseCustomDate(DateTime.UtcNow.ToString()));
        }
    }
}
