/*
 * Gives an 8-price window seven prices, so it is not ready and GetBands throws, then adds two more
 * so that the first drops out. It then checks the mean, the population deviation and the bands of
 * the last eight prices.
 */
using MktProApi.Lib;

namespace MktProApi.Tests
{
    public class BollingerBandCalculatorTests
    {
        [Fact]
        public void Bands_UseThePopulationDeviationOfTheLastPeriodPrices()
        {
            var calculator = new BollingerBandCalculator(period: 8, multiplier: 2.0);
            foreach (var price in new double[] { 100, 2, 4, 4, 4, 5, 5 })
            {
                calculator.AddPrice(price);
            }
            Assert.False(calculator.IsReady);
            Assert.Throws<InvalidOperationException>(() => calculator.GetBands());

            // 100 slides out of the window: 2, 4, 4, 4, 5, 5, 7, 9 has mean 5 and population
            // deviation 2 (the sample deviation would be 2.14).
            calculator.AddPrice(7);
            calculator.AddPrice(9);
            var bands = calculator.GetBands();

            Assert.Equal(5, bands.Middle, 9);
            Assert.Equal(2, bands.StdDev, 9);
            // Upper and lower are 5 ± 2 × 2, giving 9 and 1; the last argument of Assert.Equal is
            // the number of decimal places compared.
            Assert.Equal(9, bands.Upper, 9);
            Assert.Equal(1, bands.Lower, 9);
        }
    }
}
