/*
 * Generates a random-walk series of one-minute candles for yesterday's date, starting at 24000 and
 * running from 09:15 up to the earlier of 15:30 or the current time of day. Each candle opens at
 * the previous close, and its close moves by a normally distributed step drawn from
 * NextStandardNormal.
 */
using MktProApi.Models;
using MktProApi.Services.Interfaces;

namespace MktProApi.Services
{
    public class SimulatorService : ISimulatorService
    {
        /// <summary>
        /// One generator is reused for both the normal draws and the volumes.
        /// </summary>
        private readonly Random _random = new Random();
        public List<Candle> GetNifty50Candles()
        {
            var candles = new List<Candle>();

            // The current time of day, on the day before today.
            DateTime now = DateTime.Now.AddDays(-1);
            DateTime tradingDay = now.Date;
            DateTime marketClose = tradingDay.AddHours(15).AddMinutes(30);

            // Before 09:15 there is nothing to simulate, so an empty list is returned.
            if(now < tradingDay.AddHours(9).AddMinutes(15))
            {
                return candles;
            }

            // For example, at 10:00:30 the loop covers 09:15 through 10:00, giving 46 candles;
            // after the close it covers 09:15 through 15:30, giving 376.
            DateTime end = now > marketClose ? marketClose : now;

            double basePrice = 24000.0;
            DateTime marketOpen = tradingDay.Date.AddHours(9).AddMinutes(15);

            for (DateTime t = marketOpen; t <= end; t = t.AddMinutes(1))
            {
                // Volatility scaling
                double volatility = basePrice * 0.0005; // ~0.05%

                double open = basePrice;
                // At 24000 the volatility is 12, so one standard deviation moves the close by 12
                // points.
                double close = basePrice + NextStandardNormal() * volatility;

                // The wicks extend beyond the body by a half-normal multiple of half the
                // volatility.
                double high = Math.Max(open, close) + Math.Abs(NextStandardNormal()) * volatility * 0.5;
                double low = Math.Min(open, close) - Math.Abs(NextStandardNormal()) * volatility * 0.5;

                if (high < low)
                {
                    var temp = high;
                    high = low;
                    low = temp;
                }

                // The upper bound is exclusive, so volume ranges from 1000 to 49999.
                long volume = _random.Next(1000, 50000);

                candles.Add(new Candle
                {
                    Timestamp = t,
                    Open = Math.Round(open, 2),
                    High = Math.Round(high, 2),
                    Low = Math.Round(low, 2),
                    Close = Math.Round(close, 2),
                    Volume = volume
                });

                basePrice = close; // next candle continues from this close
            }

            return candles;
        }

        /// <summary>
        /// Box–Muller transform; 1.0 minus NextDouble lies in (0, 1], so Log never receives zero.
        /// </summary>
        private double NextStandardNormal()
        {
            double u1 = 1.0 - _random.NextDouble();
            double u2 = 1.0 - _random.NextDouble();
            return Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
        }
    }
}
