/*
 * Carry an order placement. PlaceOrderDto is bound from the placeorder POST body and stored by
 * IOrderRepository.InsertOrderRequestAsync, which returns an int, and PlaceOrderResponse is stored
 * by InsertOrderResponseAsync together with an int request id.
 */
namespace MktProApi.Models
{
    public class PlaceOrderDto
    {
        public string OrderMode { get; set; }
        public string ClientCode { get; set; }
        /// <summary>
        /// Exchange and segment are single characters, so a request body must supply one-character
        /// values for them.
        /// </summary>
        public char Exchange { get; set; }
        public char ExchangeType { get; set; }
        public int ScripCode { get; set; }
        public string? ScripData { get; set; }
        public string OrderType { get; set; }
        public int Quantity { get; set; }
        public int DisQty { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// StopLossPrice is the only optional price, and Quantity, DisQty and Price default to 0
        /// when omitted.
        /// </summary>
        public decimal? StopLossPrice { get; set; }
        public bool IsIntraday { get; set; }
        public int OrderValidity { get; set; }
        public string? AHPlaced { get; set; }
        public string? AppSource { get; set; }
        public string? DeviceID { get; set; }
        public int? AlgoID { get; set; }
        public string? PublicIP { get; set; }
        /// <summary>
        /// Both DateTime fields are non-nullable, so when omitted from the body they bind to
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ValidTillDate { get; set; }
        public DateTime LastRequestTime { get; set; }
        public string RefreshRate { get; set; }
        public string RemoteOrderID { get; set; }
        public int LocalOrderID { get; set; }
    }

    /// <summary>
    /// Status is an int and Time a string here, while the modify and cancel results use a string
    /// status and a DateTime time.
    /// </summary>
    public class PlaceOrderResponse
    {
        public int BrokerOrderID { get; set; }
        public string RemoteOrderID { get; set; }

        public int LocalOrderID { get; set; }
        public string ExchOrderID { get; set; }
        public string ClientCode { get; set; }
        public char Exch { get; set; }
        public char ExchType { get; set; }
        public int ScripCode { get; set; }
        public int Status { get; set; }
        public int RMSResponseCode { get; set; }
        public string? Message { get; set; }
        public string? Time { get; set; }
        public string? OrderMode { get; set; }
    }
}
