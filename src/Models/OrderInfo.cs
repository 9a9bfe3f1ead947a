using System;
using System.Collections.Generic;

namespace MktProApi.Models
{
    /// <summary>
    /// Order fields in 5paisa shape; Exchange and ExchangeType are single-character codes and Qty,
    /// ScripCode and DisQty are long.
    /// </summary>
    public class OrderInfo
    {
        public string ClientCode { get; set; }

        public char Exchange { get; set; }      // N / C / B / M
        public char ExchangeType { get; set; }  // D / C / U / O

        public string ScripData { get; set; }   // symbol or code
        public double Price { get; set; }

        public string OrderType { get; set; }        // B or S

        // 5paisa fields
        public long Qty { get; set; }
        public long ScripCode { get; set; }
        public long DisQty { get; set; }

        public double StopLossPrice { get; set; }
        public bool IsIntraday { get; set; }

        public int AppSource { get; set; }
        public string RemoteOrderID { get; set; }
        public char AHPlaced { get; set; }      // N / Y
        public string PublicIP { get; set; }

        /// <summary>
        /// Only meaningful for orders that stay valid past the trading day.
        /// </summary>
        public DateTime ValidTillDate { get; set; }

        public string ExchOrderID { get; set; }      // modify /cancel
        public DateTime LastRequestTime { get; set; }
        public string RefreshRate { get; set; }

        // Optional: MTF or algo metadata
        public List<MarketFeedDataListReq> MarketFeedData { get; set; }
    }

}
