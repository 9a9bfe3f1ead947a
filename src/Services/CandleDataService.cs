/*
 * Fetches one-minute candles for a scrip from yesterday's date through today's from the broker
 * service, reads them out of the returned JSON and hands each one to the stored procedure
 * pr_InsertCandle, one awaited call per candle on one connection. No transaction wraps the loop,
 * so if a row fails to parse or insert, the candles before it stay stored.
 */
using Dapper;
using MktProApi.Infrastructure;
using MktProApi.Models;
using MktProApi.Services.Interfaces;
using Newtonsoft.Json.Linq;
using System.Data;

namespace MktProApi.Services
{
    /// <summary>
    /// Imports the broker's 1-minute candles of yesterday and today into tbl_Candle.
    /// </summary>
    public class CandleDataService : ICandleDataService
    {
        private readonly IFivePaisaService _service;
        private readonly IDbConnectionFactory _db;

        public CandleDataService(IFivePaisaService service, IDbConnectionFactory db)
        {
            _service = service;
            _db = db;
        }

        public async Task ImportCandlesDataAsync(string scriptCode, string exchange)
        {
            var today = DateTime.Today;
            // Both dates go as yyyy-MM-dd, so on 2026-12-11 the request covers 2026-12-10 to
            // 2026-12-11, and no time of day is sent.
            var json = await _service.GetHistoricalData(scriptCode, exchange, "1m",
                today.AddDays(-1).ToString("yyyy-MM-dd"), today.ToString("yyyy-MM-dd"));

            // Each candle is [time, open, high, low, close, volume].
            var candles = JObject.Parse(json)["data"]?["candles"] as JArray ?? new JArray();

            // A reply without data.candles gives an empty array, so the loop does nothing; the
            // connection is left closed here, and Dapper opens and closes it around each call.
            using var conn = _db.CreateConnection();
            foreach (var row in candles)
            {
                var candle = new Candle
                {
                    Timestamp = row[0].Value<DateTime>(),
                    Open = row[1].Value<double>(),
                    High = row[2].Value<double>(),
                    Low = row[3].Value<double>(),
                    Close = row[4].Value<double>(),
                    Volume = row[5].Value<long>()
                };

                var p = new DynamicParameters();
                p.Add("@ScripCode", scriptCode);
                p.Add("@Exchange", exchange);
                p.Add("@Timestamp", candle.Timestamp);
                p.Add("@Open", candle.Open);
                p.Add("@High", candle.High);
                p.Add("@Low", candle.Low);
                p.Add("@Close", candle.Close);
                p.Add("@Volume", candle.Volume);

                await conn.ExecuteAsync("pr_InsertCandle", p, commandType: CommandType.StoredProcedure);
            }
        }
    }
}
