/*
 * Defines the broker client: it builds the login URL, exchanges the OAuth token, returns
 * historical data and the market feed as raw strings, downloads the scrip master CSV per segment,
 * resolves an option's scrip code, and places, modifies or cancels orders wrapped in
 * OrderResponse.
 */
using MktProApi.Models;

namespace MktProApi.Services.Interfaces
{
    public interface IFivePaisaService
    {
        Task<string> GetHistoricalData(string scriptCode, string exchange, string timeframe, string fromDate, string toDate);
        string GetLoginUrl();
        Task GetOAuthLogin(string requestToken);

        Task<string> DownloadScripMasterCsv(string segment);
        /// <summary>
        /// Finds the scrip code for one option contract by symbol, strike, option type and expiry.
        /// The segment defaults to "nse_fo".
        /// </summary>
        Task<int> ResolveOptionScripCode(string stockName,
                                         int strikePrice,
                                         string optionType,
                                         DateTime expiry,
                                         string segment = "nse_fo");
        Task<string> GetMarketFeed(OrderInfo orderInfo);
        Task<OrderResponse<PlaceOrderResponse>> PlaceOrderAsync(PlaceOrderDto order);
        Task<OrderResponse<ModificationOrderResponse>> ModifyOrderAsync(ModifyOrderDto order);
        Task<OrderResponse<CancelOrderResponse>> CancelOrderAsync(CancelOrderDto order);
    }
}
