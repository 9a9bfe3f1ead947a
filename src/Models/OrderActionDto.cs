/*
 * Records one action taken on an order, stored through IOrderRepository.InsertOrderActionAsync,
 * with the request kept as text in RequestPayload.
 */
namespace MktProApi.Models
{
    public class OrderActionDto
    {
        public int BrokerOrderID { get; set; }
        public string RemoteOrderID { get; set; }
        public string? OrderMode { get; set; }
        public string ActionType { get; set; }
        public string RequestedBy { get; set; }
        public string RequestPayload { get; set; }
    }
}
