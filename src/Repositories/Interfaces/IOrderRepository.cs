/*
 * Defines order persistence. Requests, responses and actions are stored by async methods that
 * return an id or a success flag, an order is read back by RemoteOrderID, and the three CreateDemo
 * methods build an OrderResponse synchronously from a request.
 */
using MktProApi.Lib;
using MktProApi.Models;

namespace MktProApi.Repositories.Interfaces
{
    public interface IOrderRepository
    {
        Task<OrderDto> GetOrderExchOrderDetailsAsync(string RemoteOrderID);
        Task<bool> InsertOrderActionAsync(OrderActionDto dto);
        Task<int> InsertOrderRequestAsync(PlaceOrderDto dto);
        /// <summary>
        /// Takes the response plus an int request id, which links it to a stored placement request.
        /// </summary>
        Task<int> InsertOrderResponseAsync(PlaceOrderResponse resp, int requestId);
        OrderResponse<PlaceOrderResponse> CreateDemoResponse(PlaceOrderDto dto);
        Task<bool> ModifyOrderRequestAsync(ModifyOrderDto dto);
        OrderResponse<ModificationOrderResponse> CreateDemoOrderModificationResponse(ModifyOrderDto dto);
        Task<bool> ModifyOrderResponseAsync(ModificationOrderResponse resp);
        Task<bool> CancelOrderRequestAsync(CancelOrderDto dto);
        OrderResponse<CancelOrderResponse> CreateDemoOrderCancelResponse(CancelOrderDto dto);
        Task<bool> CancelOrderResponseAsync(CancelOrderResponse resp);
    }
}
