/*
 * Calls the simulator's nifty50 endpoint and checks that it gives one-minute candles of
 * yesterday's date from 09:15 up to the current time of day, each with High and Low bounding Open
 * and Close.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using MktProApi.Models;

namespace MktProApi.Tests
{
    public class SimulatorTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public SimulatorTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        // One candle a minute of the day before, from 09:15 up to the current time of day or 15:30.
        private static int ExpectedCount(DateTime now)
        {
            // At 10:00:30 minutes is 45 and the count 46 (09:15 to 10:00); before 09:15 the count
            // is 0, and after 15:30 it stays at 376.
            var minutes = (int)Math.Floor((now.TimeOfDay - new TimeSpan(9, 15, 0)).TotalMinutes);
            return minutes < 0 ? 0 : Math.Min(minutes, 375) + 1;
        }

        [Fact]
        public async Task Nifty50_GivesYesterdaysCandlesUpToTheTimeOfDay()
        {
            var before = DateTime.Now;
            var candles = await _factory.CreateClient().GetFromJsonAsync<List<Candle>>("/api/simulator/nifty50");
            var after = DateTime.Now;

            // The clock is read before and after the call, so the count may lie anywhere between
            // the two if a minute turns during the request.
            Assert.InRange(candles!.Count, ExpectedCount(before), ExpectedCount(after));
            Assert.All(candles, c =>
            {
                Assert.Equal(DateTime.Today.AddDays(-1), c.Timestamp.Date);
                Assert.True(c.High >= Math.Max(c.Open, c.Close));
                Assert.True(c.Low <= Math.Min(c.Open, c.Close));
            });
            if (candles.Count > 0)
            {
                Assert.Equal(new TimeSpan(9, 15, 0), candles[0].Timestamp.TimeOfDay);
            }
        }
    }
}
