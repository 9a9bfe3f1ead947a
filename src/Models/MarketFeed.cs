/*
 * Shapes a market feed call: a list of MarketFeedDataListReq items names the scrips wanted, and a
 * MarketFeedResponse wraps a MarketfeedMain whose Data list holds one MarketFeedDataListRes per
 * quote. Requests give exchange and exchange type as strings, while replies carry them as single
 * characters. The request's ScripCode comes back as the unsigned Token.
 */
using System;
using System.Collections.Generic;

namespace MktProApi.Models
{
    public class MarketFeedDataListReq
    {
        public string Exch { get; set; }
        public string ExchType { get; set; }
        public int ScripCode { get; set; }
         public string ScripData { get; set; }
    }
    public class MarketFeedResponse
    {        
        public MarketfeedMain body { get; set; }
    }
    
    public class MarketfeedMain
    {
        public int Status { get; set; }
        public string Message { get; set; }
        public int CacheTime { get; set; }
        public DateTime TimeStamp { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until set or filled by deserialization; check it
        /// before iterating.
        /// </summary>
        public List<MarketFeedDataListRes> Data { get; set; }
    }

    // For the data array in 'Body'
    public class MarketFeedDataListRes
    {
        public char Exch { get; set; }
        public char ExchType { get; set; }
        public uint Token { get; set; }       // ScripCode can map to this
        public double LastRate { get; set; }
        public uint TotalQty { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double PClose { get; set; }   // Previous Close
        public DateTime TickDt { get; set; }
        public int Time { get; set; }
        public float ChgPcnt { get; set; }
        public float Chg { get; set; }
        
        public string Symbol { get; set; }       // Used for ScripData
    }

}
