/*
 * Wraps a broker's vendor HTTP API: a login step swaps a request token for an access token, and
 * the other calls use it for historical candles, market feed, order placement, modification and
 * cancellation, and contract lookup. The access token is the one piece of shared state.
 * GetOAuthLogin sets it in memory and writes it to a file. Each authorised call first reloads it
 * from that file if memory is empty, and throws if it is still missing. Each order call builds its
 * JSON payload once, records it through the order repository, then sends that same string, so the
 * stored record matches what was sent.
 */
using MktProApi.Models;
using MktProApi.Repositories.Interfaces;
using MktProApi.Services.Interfaces;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;

namespace MktProApi.Services
{
    public class FivePaisaService : IFivePaisaService

    {
        /// <summary>
        /// Bound settings. GetOAuthLogin also writes the request token back into this object.
        /// </summary>
        public readonly FivePaisaConfig _config;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Null until GetOAuthLogin succeeds or LoadToken finds a saved token. While it is set, the
        /// file is never read again.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Relative path, so the file lives in the process's current working directory.
        /// </summary>
        private const string TokenFileName = "token.json";
        private readonly string _connectionString;
        private readonly IOrderRepository _orderRepo;
        private readonly string _root;
        public FivePaisaService(IOptions<FivePaisaConfig> config, IConfiguration configuration, IOrderRepository orderRepository)
        {
            _config = config.Value;
            // Built once, so every service endpoint below is this prefix plus a relative path.
            // GetHistoricalData is the only call that uses ApiUrl directly.
            _root = _config.ApiUrl + "/VendorsAPI/Service1.svc/";
            _httpClient = new HttpClient();
            _connectionString = configuration.GetConnectionString("Connection");
            _orderRepo=orderRepository;
        }

        public string GetLoginUrl()
        {
            var responseUrl = "https://localhost:7212/api/fivepaisa/callback";
            return $"https://dev-openapi.5paisa.com/WebVendorLogin/VLogin/Index?VendorKey={_config.APIKey}&ResponseURL={responseUrl}&State=initial_login";
        }

        public async Task GetOAuthLogin(string requestToken)
        {
            // Runs before the HTTP call, so the request token is kept on the config even if the
            // exchange then fails.
            _config.RequestToken = requestToken;

            var url = _root + "GetAccessToken";


            var request = new
            {
                head = new { Key = _config.APIKey },
                body = new
                {
                    RequestToken = requestToken,
                    EncryKey = _config.EncryptionKey,
                    UserId = _config.EncryptUserId
                }
            };

            // The head/body shape above is the envelope every POST in this class sends, with the
            // API key always in head.
            var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(url, content);
            // A non-2xx status throws HttpRequestException here, before the body is read.
            response.EnsureSuccessStatusCode();

            var responseString = await response.Content.ReadAsStringAsync();
            // Parsed as dynamic, so a missing body or AccessToken shows up as null rather than a
            // deserialisation error.
            dynamic result = JsonConvert.DeserializeObject(responseString);

            if (result != null && result.body != null && result.body.AccessToken != null)
            {
                _accessToken = result.body.AccessToken;
                // The token is already in memory before saving. If the file write fails, this
                // instance keeps working, but a later instance cannot reload it.
                SaveToken(_accessToken);
            }
            else
            {
                // The raw response is included so the server's error text reaches the caller.
                throw new Exception("Failed to get access token: " + responseString);
            }
        }

        public async Task<string> GetHistoricalData(string scriptCode, string exchange, string timeframe, string fromDate, string toDate)
        {
            // Ensure token is loaded
            if (string.IsNullOrEmpty(_accessToken)) LoadToken();
            // Reached when no login has happened in this instance and no readable token file
            // exists.
            if (string.IsNullOrEmpty(_accessToken))
                throw new Exception("Access Token is missing. Please login first.");

            // Map exchange to 5Paisa format
            var exchangeCode = exchange?.ToUpper() == "NSE" ? "N" :
                               exchange?.ToUpper() == "BSE" ? "B" : "N"; // Default to NSE

            // Always the cash segment, whatever exchange is passed in.
            var exchangeType = "C"; // Cash segment

            // Construct the final URL
            var url = $"{_config.ApiUrl}/V2/historical/{exchangeCode}/{exchangeType}/{scriptCode}/{timeframe}?from={fromDate}&end={toDate}";

            // Setup auth header
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Every authorised call sends the same lowercase "bearer" prefix.
            request.Headers.Add("Authorization", "bearer " + _accessToken);

            // Send request
            var response = await _httpClient.SendAsync(request);
            // The caller gets the raw JSON string with no parsing.
            response.EnsureSuccessStatusCode();

            // Return raw JSON string
            return await response.Content.ReadAsStringAsync();
        }

        public async Task<string> GetMarketFeed(OrderInfo order)
        {
            // Same lazy token load and guard as the other authorised calls.
            if (string.IsNullOrEmpty(_accessToken)) LoadToken();
            if (string.IsNullOrEmpty(_accessToken))
                throw new Exception("Access Token is missing. Please login first.");

            // Posts the order's feed fields in the standard head/body envelope and returns the raw
            // JSON reply.
            var url = _root + "V1/MarketFeed";

            var jsonPayload = new
            {
                head = new { Key = _config.APIKey },
                body = new
                {
                    MarketFeedData = order.MarketFeedData,
                    LastRequestTime = order.LastRequestTime,
                    RefreshRate = order.RefreshRate
                }
            };

            var json = JsonConvert.SerializeObject(jsonPayload);
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, url);
            httpRequest.Headers.Add("Authorization", "bearer " + _accessToken);
            httpRequest.Content = new StringContent(json, null, "application/json");
            var response = await _httpClient.SendAsync(httpRequest);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Places an order. The repository row is written before sending, so a PLACE action is
        /// recorded even if the HTTP call later fails.
        /// </summary>
        public async Task<OrderResponse<PlaceOrderResponse>> PlaceOrderAsync(PlaceOrderDto order)
        {
            if (string.IsNullOrEmpty(_accessToken))
                LoadToken();

            if (string.IsNullOrEmpty(_accessToken))
                throw new Exception("Access Token is missing. Please login first.");

            var finalUrl = _root + "V1/PlaceOrderRequest";

            var request = new HttpRequestMessage(HttpMethod.Post, finalUrl);
            // The header goes on the message before the body is attached. Content is set only
            // after logging.
            request.Headers.Add("Authorization", "bearer " + _accessToken);

            // Serialize request payload
            var payloadJson = JsonConvert.SerializeObject(new
            {
                head = new { Key = _config.APIKey },
                body = new
                {
                    Exchange = order.Exchange,
                    ExchangeType = order.ExchangeType,
                    ScripCode = order.ScripCode,
                    Price = order.Price,
                    OrderType = order.OrderType,
                    Qty = order.Quantity,
                    DisQty = order.DisQty,
                    StopLossPrice = order.StopLossPrice,
                    IsIntraday = order.IsIntraday,
                    OrderValidity = order.OrderValidity,
                    AHPlaced = order.AHPlaced,
                    RemoteOrderID = order.RemoteOrderID
                }
            });
            // Log order action
            var orderAction = new OrderActionDto
            {
                ActionType = "PLACE",
                BrokerOrderID = 0,
                RemoteOrderID = order.RemoteOrderID,
                OrderMode = order.OrderMode,
                RequestedBy = "ALGO",
                RequestPayload = payloadJson
            };
            // The insert is awaited. If it throws, the order is never sent.
            await _orderRepo.InsertOrderActionAsync(orderAction);

            // Set content to send
            request.Content = new StringContent(payloadJson, null, "application/json");

            // Send request
            var response = await _httpClient.SendAsync(request);
            // A failed placement throws here, after the action row already exists.
            response.EnsureSuccessStatusCode();

            // Parse response
            return await response.Content.ReadFromJsonAsync<OrderResponse<PlaceOrderResponse>>();
        }

        /// <summary>
        /// Modifies an existing order, identified by ExchOrderID and RemoteOrderID.
        /// </summary>
        public async Task<OrderResponse<ModificationOrderResponse>> ModifyOrderAsync(ModifyOrderDto order)
        {
            if (string.IsNullOrEmpty(_accessToken))
                LoadToken();

            if (string.IsNullOrEmpty(_accessToken))
                throw new Exception("Access Token is missing. Please login first.");

            var finalUrl = _root + "V1/ModifyOrderRequest";

            // Serialize the request payload
        var payloadJson = JsonConvert.SerializeObject(new
        {
            head = new { Key = _config.APIKey },
            body = new
            {
                Price = order.Price ?? 0,
                Qty = order.Quantity ?? 0,
                StopLossPrice = order.StopLossPrice ?? 0,
                ExchOrderID = order.ExchOrderID,
                RemoteOrderID = order.RemoteOrderID
            }
        });
            // Log order action
            var orderAction = new OrderActionDto
        {
            ActionType = "MODIFY",
            BrokerOrderID = order.BrokerOrderID,
            RemoteOrderID = order.RemoteOrderID,
            OrderMode = order.OrderMode,
            RequestedBy = "ALGO",
            RequestPayload = payloadJson
        };

        // Logged before the request, like PlaceOrderAsync. Here the caller's BrokerOrderID is
        // recorded.
        await _orderRepo.InsertOrderActionAsync(orderAction);
            var request = new HttpRequestMessage(HttpMethod.Post, finalUrl);
        request.Headers.Add("Authorization", "bearer " + _accessToken);
        request.Content = new StringContent(payloadJson, null, "application/json");

        var response = await _httpClient.SendAsync(request);
        response.EnsureSuccessStatusCode();

        // The response body is deserialised straight into the typed envelope. It is not
        // null-checked here.
        return await response.Content.ReadFromJsonAsync<OrderResponse<ModificationOrderResponse>>();
    }

        /// <summary>
        /// Cancels an order with the same body shape as a modify, including nulls mapped to 0.
        /// </summary>
        public async Task<OrderResponse<CancelOrderResponse>> CancelOrderAsync(CancelOrderDto order)
        {
            if (string.IsNullOrEmpty(_accessToken))
                LoadToken();

            if (string.IsNullOrEmpty(_accessToken))
                throw new Exception("Access Token is missing. Please login first.");

            var finalUrl = _root + "V1/CancelOrderRequest";

            var request = new HttpRequestMessage(HttpMethod.Post, finalUrl);
            request.Headers.Add("Authorization", "bearer " + _accessToken);

            // Serialize request payload
            var payloadJson = JsonConvert.SerializeObject(new
            {
                head = new { Key = _config.APIKey },
                body = new
                {
                    Price = order.Price ?? 0,
                    Qty = order.Quantity ?? 0,
                    StopLossPrice = order.StopLossPrice ?? 0,
                    ExchOrderID = order.ExchOrderID,
                    RemoteOrderID = order.RemoteOrderID
                }
            });

            // Log order action
            var orderAction = new OrderActionDto
            {
                ActionType = "Cancel",
                BrokerOrderID = order.BrokerOrderID,
                RemoteOrderID = order.RemoteOrderID,
                OrderMode = order.OrderMode,
                RequestedBy = "ALGO",
                RequestPayload = payloadJson
            };

            await _orderRepo.InsertOrderActionAsync(orderAction);



            request.Content = new StringContent(payloadJson, null, "application/json");

            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadFromJsonAsync<OrderResponse<CancelOrderResponse>>();
        }

        /// <summary>
        /// Fetches the contract master CSV for one segment. No Authorization header is sent, so
        /// this works without logging in.
        /// </summary>
        public async Task<string> DownloadScripMasterCsv(string segment)
        {
            // Empty or whitespace segments are rejected before any request.
            if (string.IsNullOrWhiteSpace(segment))
                throw new ArgumentException("Segment cannot be empty", nameof(segment));

            // Construct final URL
            var finalUrl = _root + "ScripMaster/segment/" + segment;

            using var request = new HttpRequestMessage(HttpMethod.Get, finalUrl);

            // If _httpClient is reused, do not dispose it
            var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStringAsync();
        }

    /// <summary>
    /// Maps an option description to a numeric scrip code. It downloads and parses the full master
    /// on every call and takes the first matching row.
    /// </summary>
    public async Task<int> ResolveOptionScripCode(string stockName,int strikePrice, string optionType, DateTime expiry, string segment = "nse_fo")
        {
            var csv = await DownloadScripMasterCsv(segment);
            // Parsing is done in ProcessHelper, so the row fields used below come from there.
            var records = ProcessHelper.ParseCsv(csv);

            // Only exchange "N" and type "D" rows are searched. The name match ignores case, so
            // "nifty" matches "NIFTY". The strike must equal the integer passed in, and the option
            // type must match exactly, case included. Expiry is compared by date only, so 14:30 on
            // a given day matches that day's contract. Rows with a null Expiry never match.
            var scrip = records.FirstOrDefault(r =>
                r.Exch == "N" &&
                r.ExchType == "D" &&
                r.SymbolRoot.Equals(stockName, StringComparison.OrdinalIgnoreCase) &&
                r.StrikeRate == strikePrice &&
                r.ScriptType == optionType &&
                r.Expiry?.Date == expiry.Date);

            // No match, including a wrong segment or an empty CSV, throws instead of returning 0.
            if (scrip == null)
                throw new Exception("Option contract not found in ScripMaster");

            return scrip.ScripCode;
        }

        /// <summary>
        /// Stores the token as JSON with an Expiry field holding the save time. Nothing in this
        /// class reads that field back.
        /// </summary>
        private void SaveToken(string token)
        {
            try
            {
                var tokenData = new
                {
                    Token = token,
                    Expiry = DateTime.Now
                };

                var json = JsonConvert.SerializeObject(tokenData);

                // Save to JSON file
                File.WriteAllText(TokenFileName, json);
            }
            catch (Exception ex)
            {
                // Write errors are only logged to the console, so the login call still succeeds.
                Console.WriteLine("Failed to save token: " + ex.Message);
            }
        }

        /// <summary>
        /// Fills _accessToken from the file if it exists and has a Token value. Otherwise the field
        /// stays empty and the caller's guard throws.
        /// </summary>
        private void LoadToken()
        {
            try
            {
                if (File.Exists(TokenFileName))
                {
                    var json = File.ReadAllText(TokenFileName);
                    // Read as dynamic, so a file without Token is skipped rather than failing.
                    var tokenData = JsonConvert.DeserializeObject<dynamic>(json);

                    if (tokenData != null && tokenData.Token != null)
                    {
                        _accessToken = tokenData.Token;
                    }
                }
            }
            catch (Exception ex)
            {
                // Read or parse errors are swallowed, so a corrupt file acts like a missing one.
                Console.WriteLine("Failed to load token: " + ex.Message);
            }
        }
    }
}
