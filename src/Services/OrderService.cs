/*
 * Places, modifies and cancels orders, and each call follows the same sequence. It validates the
 * DTO, records the request through the order repository, and gets a response from the exchange
 * client when OrderMode is "LIVE" or from a repository-built demo response otherwise. It then
 * stamps the mode onto the response body, records the response and maps it into an OrderResult.
 * Validation throws before anything is recorded. Placement and cancellation assign a fresh
 * RemoteOrderID, while modification looks up the stored order by the caller's RemoteOrderID to
 * copy its exchange order ID.
 */
using MktProApi.Lib;
using MktProApi.Models;
using MktProApi.Repositories;
using MktProApi.Repositories.Interfaces;
using MktProApi.Services.Interfaces;

namespace MktProApi.Services
{
    public class OrderService : IOrderService
    {
        private readonly IOrderRepository _orderRepo;
        private readonly IFivePaisaService _exchangeClient;

        public OrderService(IOrderRepository orderRepo, IFivePaisaService exchangeClient)
        {
            _orderRepo = orderRepo;
            _exchangeClient = exchangeClient;
        }
        /// <summary>
        /// Throws a plain Exception for a non-positive quantity or price, or for a quantity smaller
        /// than the disclosed quantity; for example Quantity 50 with DisQty 100 throws.
        /// </summary>
        private void ValidateOrder(PlaceOrderDto order)
        {
            if (order.Quantity <= 0)
                throw new Exception("Invalid quantity");
            if(order.Price <= 0) throw new Exception("Price required for order");
            if (order.Quantity < order.DisQty) throw new Exception("Quantity must be less then Disclosed Quantity");
        }
        public async Task<OrderResult> PlaceOrderAsync(PlaceOrderDto dto)
        {
            ValidateOrder(dto);
            // The "N" format gives 32 hex digits without hyphens, and the ID is set before the
            // insert so the stored request and the outgoing order carry the same value.
            dto.RemoteOrderID = Guid.NewGuid().ToString("N");
            // The returned request ID is what links the response row to this request row.
            int requestId = await _orderRepo.InsertOrderRequestAsync(dto);

            // Any OrderMode other than exactly "LIVE" (a case-sensitive comparison) takes the demo
            // path, so no exchange call is made.
            OrderResponse<PlaceOrderResponse> apiResponse = dto.OrderMode=="LIVE" ? await _exchangeClient.PlaceOrderAsync(dto) : _orderRepo.CreateDemoResponse(dto);
            // Set before persisting so the stored response records which path produced it.
            apiResponse.body.OrderMode = dto.OrderMode;
            await _orderRepo.InsertOrderResponseAsync(apiResponse.body, requestId);

            // A Status of 0 maps to "Success" and any other code to "Failed"; Time arrives as a
            // string and is parsed by DataHelper.ParseCustomDate.
            return new OrderResult
            {
                BrokerOrderID = apiResponse.body.BrokerOrderID,
                RemoteOrderID = apiResponse.body.RemoteOrderID,
                Status = apiResponse.body.Status == 0 ? "Success" : "Failed",
                Message = apiResponse.body.Message,
                ResponseTime = DataHelper.ParseCustomDate(apiResponse.body.Time),
                IsSuccess = apiResponse.body.Status == 0,
                OrderMode = apiResponse.body.OrderMode
            };
        }
        /// <summary>
        /// Same checks as ValidateOrder, but each applies only when the nullable field is supplied,
        /// so a modification can leave quantity or price unchanged; an empty exchange order ID also
        /// throws.
        /// </summary>
        private void ValidateModifyOrder(ModifyOrderDto order)
        {
            if (order.Quantity != null && order.Quantity <= 0)
                throw new Exception("Invalid quantity");
            if (order.Price != null && order.Price <= 0) throw new Exception("Price required for order");
            if (order.Quantity != null && order.DisQty != null && order.Quantity < order.DisQty) throw new Exception("Quantity must be less then Disclosed Quantity");
            if (order.ExchOrderID == "") throw new Exception("Invalid Exchange ID");
        }
        public async Task<OrderResult> ModifyOrderAsync(ModifyOrderDto dto)
        {
            OrderDto storedOrder = await _orderRepo.GetOrderExchOrderDetailsAsync(dto.RemoteOrderID);

            // Overwrites any caller-supplied exchange order ID with the stored one, and must run
            // before validation because the validator checks this field.
            dto.ExchOrderID = storedOrder.ExchOrderID;

            ValidateModifyOrder(dto);

            // Unlike placement, no request ID is kept, and the response is stored without one.
            await _orderRepo.ModifyOrderRequestAsync(dto);
            OrderResponse<ModificationOrderResponse> apiResponse = dto.OrderMode == "LIVE" ? await _exchangeClient.ModifyOrderAsync(dto) : _orderRepo.CreateDemoOrderModificationResponse(dto);
            apiResponse.body.OrderMode = dto.OrderMode;
            await _orderRepo.ModifyOrderResponseAsync(apiResponse.body);

            // Status and Time are passed through as returned, without the mapping used for
            // placement.
            return new OrderResult
            {
                BrokerOrderID = apiResponse.body.BrokerOrderID,
                RemoteOrderID = apiResponse.body.RemoteOrderID,
                Status = apiResponse.body.Status,
                Message = apiResponse.body.Message,
                ResponseTime = apiResponse.body.Time,
                IsSuccess = true,
                OrderMode = apiResponse.body.OrderMode
            };
        }
        /// <summary>
        /// Only an empty-string exchange order ID is rejected here.
        /// </summary>
        private void ValidateCancelOrder(CancelOrderDto order)
        {
            if (order.ExchOrderID == "") throw new Exception("Invalid Exchange ID");
        }
        public async Task<OrderResult> CancelOrderAsync(CancelOrderDto dto)
        {
            ValidateCancelOrder(dto);

            // A new RemoteOrderID is generated for the cancel request instead of reusing the
            // order's existing one.
            dto.RemoteOrderID = Guid.NewGuid().ToString("N");
            await _orderRepo.CancelOrderRequestAsync(dto);
            OrderResponse<CancelOrderResponse> apiResponse = dto.OrderMode == "LIVE" ? await _exchangeClient.CancelOrderAsync(dto) : _orderRepo.CreateDemoOrderCancelResponse(dto);
            apiResponse.body.OrderMode = dto.OrderMode;
            await _orderRepo.CancelOrderResponseAsync(apiResponse.body);
            return new OrderResult
            {
                BrokerOrderID = apiResponse.body.BrokerOrderID,
                RemoteOrderID = apiResponse.body.RemoteOrderID,
                Status = apiResponse.body.Status,
                Message = apiResponse.body.Message,
                ResponseTime = apiResponse.body.Time,
                IsSuccess = true,
                OrderMode = apiResponse.body.OrderMode
            };
        }
    }
}
