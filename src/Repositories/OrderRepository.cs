/*
 * Stores the order lifecycle through Dapper. Place, modify and cancel each have a request method
 * and a response method that call stored procedures, plus a method that builds a canned broker
 * reply for demo mode. Every database method opens its own connection from the injected factory
 * and disposes it on return, so calls share nothing but that factory. Placing returns
 * database-generated IDs through output parameters, and a response row is tied to its request by
 * the ID the caller passes in.
 */
using Dapper;
using MktProApi.Infrastructure;
using MktProApi.Lib;
using MktProApi.Models;
using MktProApi.Repositories.Interfaces;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Threading.Tasks;

namespace MktProApi.Repositories
{
    public class OrderRepository : IOrderRepository
    {
        /// <summary>
        /// Source of new connections; held for the repository's lifetime, while each connection
        /// lives only for one method call.
        /// </summary>
        private readonly IDbConnectionFactory _db;

        public OrderRepository(IDbConnectionFactory db)
        {
            _db = db;
        }

        /// <summary>
        /// The inner join drops requests that have no response row yet, and with several response
        /// rows only the first row the reader yields is used, since the query has no ORDER BY.
        /// </summary>
        public async Task<OrderDto> GetOrderExchOrderDetailsAsync(string RemoteOrderID)
        {
            using var conn = _db.CreateConnection();
            DynamicParameters p = new DynamicParameters();
            p.Add("@RemoteOrderID", RemoteOrderID);

            // Declared after conn, so the reader is disposed before the connection when the method
            // exits.
            using var reader = await conn.ExecuteReaderAsync(
                sql: @"select r.ExchOrderID,o.RemoteOrderID,o.ClientCode,o.ScripCode,Qty ,DisQty,Price,StopLossPrice,o.OrderMode, r.Status
from tbl_OrderRequest o inner join tbl_OrderResponse r on o.RemoteOrderID = r.RemoteOrderID 
		   where o.RemoteOrderID = @RemoteOrderID ",
                param: p,
                commandType: CommandType.Text
            );

            // Read advances to the first row; false means no match, and the caller gets null
            // rather than an exception.
            if (!reader.Read())
                return null;

            // Convert.ToInt32 and Convert.ToDecimal throw on a DBNull column, so a null Qty,
            // DisQty, Price or ScripCode makes this call fail rather than return zero; a null
            // StopLossPrice is read as null.
            return new OrderDto
            {
                ExchOrderID = Convert.ToString(reader["ExchOrderID"]),
                RemoteOrderID = Convert.ToString(reader["RemoteOrderID"]),
                ClientCode = Convert.ToString(reader["ClientCode"]),
                ScripCode = Convert.ToInt32(reader["ScripCode"]),
                Quantity = Convert.ToInt32(reader["Qty"]),
                DisQty = Convert.ToInt32(reader["DisQty"]),
                Price = Convert.ToDecimal(reader["Price"]),
                StopLossPrice = reader["StopLossPrice"] == DBNull.Value ? null : Convert.ToDecimal(reader["StopLossPrice"]),
                OrderMode = Convert.ToString(reader["OrderMode"]),
                OrderStatus = Convert.ToString(reader["Status"])
            };
        }

        /// <summary>
        /// Logs one action on an existing order through pr_InsertOrderAction; it always returns
        /// true, so a failure only shows up as an exception from Dapper or the procedure.
        /// </summary>
        public async Task<bool> InsertOrderActionAsync(OrderActionDto dto)
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            p.Add("@OrderMode", dto.OrderMode);
            p.Add("@BrokerOrderID", dto.BrokerOrderID);
            p.Add("@RemoteOrderID", dto.RemoteOrderID);
            p.Add("@ActionType", dto.ActionType);
            p.Add("@RequestPayload", dto.RequestPayload);
            p.Add("@RequestedBy", dto.RequestedBy);

            await conn.ExecuteAsync("pr_InsertOrderAction", p, commandType: CommandType.StoredProcedure);

            return true;
        }

        /// <summary>
        /// Stores a new order request and returns the LocalOrderID the procedure sets as an output
        /// parameter, which can only be read once ExecuteAsync has completed.
        /// </summary>
        public async Task<int> InsertOrderRequestAsync(PlaceOrderDto dto)
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            // ================================
            // Input Parameters
            // ================================
            p.Add("@OrderMode", dto.OrderMode);
            p.Add("@ClientCode", dto.ClientCode);
            p.Add("@Exchange", dto.Exchange);
            p.Add("@ExchangeType", dto.ExchangeType);

            p.Add("@ScripCode", dto.ScripCode);
            // The procedure parameter is named @ScriptData while the DTO property is ScripData;
            // Dapper binds by this name, so it has to match the procedure's declaration.
            p.Add("@ScriptData", dto.ScripData);
            p.Add("@OrderType", dto.OrderType);
            p.Add("@Qty", dto.Quantity);
            p.Add("@DisQty", dto.DisQty);
            p.Add("@Price", dto.Price);
            p.Add("@StopLossPrice", dto.StopLossPrice);
            p.Add("@IsIntraday", dto.IsIntraday);
            p.Add("@OrderValidity", dto.OrderValidity);
            p.Add("@AHPlaced", dto.AHPlaced);

            p.Add("@AppSource", dto.AppSource);
            p.Add("@DeviceID", dto.DeviceID);
            p.Add("@AlgoID", dto.AlgoID);
            p.Add("@PublicIP", dto.PublicIP);

            p.Add("@ValidTillDate", dto.ValidTillDate);
            p.Add("@LastRequestTime", dto.LastRequestTime);
            p.Add("@RefreshRate", dto.RefreshRate);
            // RemoteOrderID is the caller's own reference; GetOrderExchOrderDetailsAsync later
            // finds the order by it and joins it to its response row.
            p.Add("@RemoteOrderID", dto.RemoteOrderID);

            // ================================
            // OUTPUT PARAMETER
            // ================================
            p.Add(
                "@LocalOrderID",
                dbType: DbType.Int32,
                direction: ParameterDirection.Output
            );

            // ================================
            // EXECUTE SP
            // ================================
            await conn.ExecuteAsync(
                "pr_PlaceOrder_Request",
                p,
                commandType: CommandType.StoredProcedure
            );

            // ================================
            // RETURN OUTPUT VALUE
            // ================================
            return p.Get<int>("@LocalOrderID");
        }

        public async Task<int> InsertOrderResponseAsync(PlaceOrderResponse resp, int requestId )
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            // ================================
            // INPUT PARAMETERS
            // ================================
            p.Add("@OrderRequestID", requestId);
      
            p.Add("@OrderMode", resp.OrderMode);
            p.Add("@BrokerOrderID", resp.BrokerOrderID);
            p.Add("@ClientCode", resp.ClientCode);
            p.Add("@Exch", resp.Exch);
            p.Add("@ExchType", resp.ExchType);
            p.Add("@ExchOrderID", resp.ExchOrderID);
            p.Add("@LocalOrderID", resp.LocalOrderID);
            p.Add("@RMSResponseCode", resp.RMSResponseCode);
            p.Add("@Message", resp.Message);
            p.Add("@ScripCode", resp.ScripCode);
            p.Add("@Status", resp.Status);
            // resp.Time is a string; CreateDemoResponse fills it in the form
            // "/Date(milliseconds)/", for example "/Date(1234)/", and the result of
            // DataHelper.ParseCustomDate is what goes in as @ResponseTime.
            p.Add("@ResponseTime", DataHelper.ParseCustomDate(resp.Time));
            p.Add("@RemoteOrderID", resp.RemoteOrderID);


            // ================================
            // OUTPUT PARAMETER
            // ================================
            p.Add(
                "@OrderResponseID",
                dbType: DbType.Int32,
                direction: ParameterDirection.Output
            );

            // ================================
            // EXECUTE SP
            // ================================
            await conn.ExecuteAsync(
                "pr_PlaceOrder_Response",
                p,
                commandType: CommandType.StoredProcedure
            );

            // ================================
            // RETURN OUTPUT VALUE
            // ================================
            return p.Get<int>("@OrderResponseID");

        }

        /// <summary>
        /// Builds an in-memory success reply for demo mode without touching the database or broker:
        /// head status "0" with "Success", and body Status 0 with RMSResponseCode 0. Client,
        /// exchange, scrip and both order references are echoed from dto.
        /// </summary>
        public OrderResponse<PlaceOrderResponse> CreateDemoResponse(PlaceOrderDto dto)
        {
            // BrokerOrderID is the negated absolute hash of a new Guid, so any value it returns is
            // zero or below. ExchOrderID is "DM" plus a 36-character Guid string, 38 characters in
            // all.
            return new OrderResponse<PlaceOrderResponse>
            {
                head = new Reshead { responseCode = "", status = "0", statusDescription = "Success" },
             
                body = new PlaceOrderResponse
                {
                   
                    BrokerOrderID = -Math.Abs(Guid.NewGuid().GetHashCode()),
                    ExchOrderID = "DM" + Guid.NewGuid().ToString(),
                    RemoteOrderID = dto.RemoteOrderID,
                    LocalOrderID = dto.LocalOrderID,
                    ClientCode = dto.ClientCode,
                    Exch = dto.Exchange,
                    ExchType = dto.ExchangeType,
                    ScripCode = dto.ScripCode,
                    Status = 0,
                    RMSResponseCode = 0,
                    Message = "Demo order accepted",
                    Time = "/Date(" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + ")/",
                    OrderMode = "DEMO"
                }
            };
        }


        /// <summary>
        /// Records a modification keyed by RemoteOrderID and ExchOrderID with the new quantity,
        /// disclosed quantity, price and stop loss. Like the other writes, it returns true whenever
        /// the procedure runs without throwing.
        /// </summary>
        public async Task<bool> ModifyOrderRequestAsync(ModifyOrderDto dto)
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            p.Add("@OrderMode", dto.OrderMode);
            p.Add("@RemoteOrderID", dto.RemoteOrderID);
            p.Add("@ExchOrderID", dto.ExchOrderID);
            p.Add("@Qty", dto.Quantity);
            p.Add("@DisQty", dto.DisQty);
            p.Add("@Price", dto.Price);
            p.Add("@StopLossPrice", dto.StopLossPrice);
           

            await conn.ExecuteAsync("pr_ModifyOrderRequest", p, commandType: CommandType.StoredProcedure);

            return true;
        }

        /// <summary>
        /// Demo counterpart to a live modify reply: IDs, client and scrip come from dto, but Exch
        /// and ExchType are fixed at 'N' and 'D' whatever the order's real exchange. Time is a
        /// DateTime here, not the "/Date(n)/" string used when placing.
        /// </summary>
        public OrderResponse<ModificationOrderResponse> CreateDemoOrderModificationResponse(ModifyOrderDto dto)
        {
            return new OrderResponse<ModificationOrderResponse>
            {
                head = new Reshead { responseCode = "", status = "0", statusDescription = "Success" },

                body = new ModificationOrderResponse
                {

                    BrokerOrderID = dto.BrokerOrderID  ,
                    ExchOrderID = dto.ExchOrderID  ,
                    RemoteOrderID = dto.RemoteOrderID ,
                    ClientCode = dto.ClientCode ,
                    Exch = 'N',
                    ExchType = 'D',
                    ScripCode = dto.ScripCode,
                    Status = "Open",
                    RMSResponseCode = 0,
                    Message = "Demo order modified",
                    Time = DateTime.UtcNow,
                    OrderMode = "DEMO"
                }
            };
        }


        /// <summary>
        /// Only OrderMode and ExchOrderID are sent to pr_ModifyOrder_Response; the reply's status,
        /// message and RMS code are not passed, so the procedure gets only the order these two
        /// identify.
        /// </summary>
        public async Task<bool> ModifyOrderResponseAsync(ModificationOrderResponse resp)
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            p.Add("@OrderMode", resp.OrderMode);
            p.Add("@ExchOrderID", resp.ExchOrderID);


            await conn.ExecuteAsync("pr_ModifyOrder_Response" , p, commandType: CommandType.StoredProcedure);

            return true;
        }

        /// <summary>
        /// Unlike ModifyOrderRequestAsync, this identifies the order to pr_CancelOrder_Request by
        /// ExchOrderID alone, with no RemoteOrderID.
        /// </summary>
        public async Task<bool> CancelOrderRequestAsync(CancelOrderDto dto)
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            p.Add("@OrderMode", dto.OrderMode);
            p.Add("@ExchOrderID", dto.ExchOrderID);
            p.Add("@Qty", dto.Quantity);
            p.Add("@DisQty", dto.DisQty);
            p.Add("@Price", dto.Price);
            p.Add("@StopLossPrice", dto.StopLossPrice);

            await conn.ExecuteAsync("pr_CancelOrder_Request", p, commandType: CommandType.StoredProcedure);

            return true;
        }

        /// <summary>
        /// Like the modify demo, this echoes the order's own broker and exchange IDs.
        /// </summary>
        public OrderResponse<CancelOrderResponse> CreateDemoOrderCancelResponse(CancelOrderDto dto)
        {
            // Exch and ExchType are fixed at 'N' and 'D' as in the modify demo, and Status is
            // "Cancelled" where the modify demo gives "Open".
            return new OrderResponse<CancelOrderResponse>
            {
                head = new Reshead { responseCode = "", status = "0", statusDescription = "Success" },

                body = new CancelOrderResponse
                {

                    BrokerOrderID = dto.BrokerOrderID,
                    ExchOrderID = dto.ExchOrderID,
                    RemoteOrderID = dto.RemoteOrderID,
                    ClientCode = dto.ClientCode ,
                    Exch = 'N',
                    ExchType = 'D',
                    ScripCode = dto.ScripCode,
                    Status = "Cancelled",
                    RMSResponseCode = 0,
                    Message = "Demo order cancelled",
                    Time = DateTime.UtcNow,
                    OrderMode = "DEMO"
                }
            };
        }

        /// <summary>
        /// As with the modify reply, only OrderMode and ExchOrderID reach pr_CancelOrder_Response,
        /// and true is returned whenever the call does not throw.
        /// </summary>
        public async Task<bool> CancelOrderResponseAsync(CancelOrderResponse resp)
        {
            using var conn = _db.CreateConnection();
            var p = new DynamicParameters();

            p.Add("@OrderMode", resp.OrderMode);
            p.Add("@ExchOrderID", resp.ExchOrderID);


            await conn.ExecuteAsync("pr_CancelOrder_Response", p, commandType: CommandType.StoredProcedure);


            return true;


        }
    }
}
