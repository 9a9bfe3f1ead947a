/*
 * Holds one price bar: its time, open, high, low and close prices, and traded volume.
 */
using System;

namespace MktProApi.Models
{
    public class Candle
    {
        public DateTime Timestamp { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public long Volume { get; set; }
    }
}
