/*
 * Holds one band result: the window mean as Middle, Upper and Lower around it, and the deviation
 * they were built from.
 */
namespace MktProApi.Lib
{
    public class BollingerBands
    {
        public double Upper { get; set; }
        public double Middle { get; set; }
        public double Lower { get; set; }
        public double StdDev { get; set; }
    }
}
