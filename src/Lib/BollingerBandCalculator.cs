/*
IsReady → checks if enough data points are available for calculation
GetBands() → returns BollingerBands object with Upper, Middle, Lower, and StdDev
StdDev → population standard deviation (denominator = N, not N-1)
 */
namespace MktProApi.Lib
{
    public class BollingerBandCalculator
    {
        /// <summary>
        /// Window length and band width in standard deviations. The defaults give a 30-price window
        /// with bands two deviations from the mean.
        /// </summary>
        private readonly int _period;
        private readonly double _multiplier;

        /// <summary>
        /// Holds the most recent prices with the oldest at the front, so Dequeue drops the oldest
        /// one.
        /// </summary>
        private readonly Queue<double> _prices;

        public BollingerBandCalculator(
            int period = 30,
            double multiplier = 2.0)
        {
            _period = period;
            _multiplier = multiplier;
            _prices = new Queue<double>();
        }

        public void AddPrice(double price)
        {
            _prices.Enqueue(price);

            // Trimming after each add keeps at most _period prices: with period 3, adding 1, 2, 3,
            // 4 leaves 2, 3, 4.
            if (_prices.Count > _period)
                _prices.Dequeue();
        }

        /// <summary>
        /// Ready only when the window holds exactly _period prices, and with fewer GetBands throws.
        /// </summary>
        public bool IsReady => _prices.Count == _period;

        public BollingerBands GetBands()
        {
            if (!IsReady)
                throw new InvalidOperationException(
                    "Not enough data to calculate Bollinger Bands");

            double mean = _prices.Average();

            // Example with period 3 and prices 2, 4, 6: the mean is 4, the squared differences 4,
            // 0, 4 sum to 8, and 8/3 ≈ 2.667 gives a deviation ≈ 1.633. With multiplier 2 this
            // makes Upper ≈ 7.27 and Lower ≈ 0.73.
            double stdDev = CalculatePopulationStdDev(_prices, mean);

            return new BollingerBands
            {
                Middle = mean,
                Upper = mean + _multiplier * stdDev,
                Lower = mean - _multiplier * stdDev,
                StdDev = stdDev
            };
        }

        private static double CalculatePopulationStdDev(
            IEnumerable<double> values,
            double mean)
        {
            double sumSquaredDiff = values.Sum(v => Math.Pow(v - mean, 2));
            return Math.Sqrt(sumSquaredDiff /
                             values.Count());
        }
    }
}
