/*
 * Supplies a list of Nifty 50 candles synchronously for the simulator endpoint.
 */
using MktProApi.Models;

namespace MktProApi.Services.Interfaces
{
    public interface ISimulatorService
    {
        List<Candle> GetNifty50Candles();
    }
}
