/*
 * Imports candle data for one script code on one exchange, asynchronously.
 */
namespace MktProApi.Services.Interfaces
{
    public interface ICandleDataService
    {
        Task ImportCandlesDataAsync(string scriptCode, string exchange);
    }
}
