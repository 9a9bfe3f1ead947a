/*
 * Defines the order operations the controller calls, each returning an OrderResult whose IsSuccess
 * decides between 200 and 400.
 */
using MktProApi.Models;

namespace MktProApi.Services.Interfaces
{
    public interface IOrderService
    {
        Task<OrderResult> PlaceOrderAsync(PlaceOrderDto dto);
        Task<OrderResult> ModifyOrderAsync(ModifyOrderDto dto);
        Task<OrderResult> CancelOrderAsync(CancelOrderDto dto);
    }
}
