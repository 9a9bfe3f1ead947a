/*
 * Carry a cancellation. CancelOrderDto is bound from the body of the cancelorder POST and passed
 * to IOrderService, and CancelOrderResponse is the result type that OrderResponse wraps and
 * IOrderRepository.CancelOrderResponseAsync stores.
 */
namespace MktProApi.Models
{
    public class CancelOrderDto
    {
        public int BrokerOrderID { get; set; }
        /// <summary>
        /// Only RemoteOrderID, BrokerOrderID and ScripCode are non-nullable here. The rest may be
        /// left out of the request body.
        /// </summary>
        public string? ExchOrderID { get; set; }
        public string RemoteOrderID { get; set; }
        public string? ClientCode { get; set; }
        public int ScripCode { get; set; }
        public int? Quantity { get; set; }
        public int? DisQty { get; set; }
        public decimal? Price { get; set; }
        public decimal? StopLossPrice { get; set; }
        public string? OrderMode { get; set; }
    }

    public class CancelOrderResponse
    {
        public int BrokerOrderID { get; set; }
        public string RemoteOrderID { get; set; }
        public string ExchOrderID { get; set; }
        public string ClientCode { get; set; }
        /// <summary>
        /// Exchange and exchange type are single characters here, unlike the string fields on
        /// ScripMasterRecord.
        /// </summary>
        public char Exch { get; set; }
        public char ExchType { get; set; }
        public int ScripCode { get; set; }
        public string? Status { get; set; }
        public int RMSResponseCode { get; set; }
        public string? Message { get; set; }
        public DateTime Time { get; set; }
        public string? OrderMode { get; set; }
    }
}
