/*
 * Exposes the broker-facing HTTP API under api/FivePaisa and hands each action to one of three
 * injected services: login, historical data, scrip lookup and market feed go to IFivePaisaService,
 * candle import to ICandleDataService, and order placement, modification and cancellation to
 * IOrderService. The login action redirects to the URL the service builds, and the callback action
 * passes the RequestToken query value back to the service for the OAuth exchange. Most actions
 * catch any exception and answer 500 with the exception message in an ApiResponse, and the order
 * actions also turn an unsuccessful OrderResult into 400.
 */
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using MktProApi.Lib;
using MktProApi.Models;
using MktProApi.Services.Interfaces;

namespace MktProApi.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class FivePaisaController : ControllerBase
    {
        private readonly IFivePaisaService _service;
        private readonly ICandleDataService _candleDataService;
        private readonly IOrderService _orderService;

        public FivePaisaController(IFivePaisaService service, ICandleDataService candleDataService, IOrderService orderservice)
        {
            _service = service;
            _candleDataService = candleDataService;
            _orderService = orderservice;
        }

        // 🔐 Step 1: Redirect user to login
        [HttpGet("login")]
        public IActionResult Login()
        {
            return Redirect(_service.GetLoginUrl());
        }

        // 🔁 Step 2: Callback from 5paisa
        [HttpGet("callback")]
        public async Task<IActionResult> Callback([FromQuery(Name = "RequestToken")] string requestToken)
        {
            // Binding reads the exact query name RequestToken, so an absent value arrives as null
            // and is answered with 400 here.
            if (string.IsNullOrEmpty(requestToken))
            {
                return BadRequest("Request Token is missing");
            }

            try
            {
                // If the token exchange throws, the catch below answers 500 with the message, so
                // reaching the next line means GetOAuthLogin completed without throwing.
                await _service.GetOAuthLogin(requestToken);

                // The success body echoes back the token the caller supplied.
                return Ok(new ApiResponse<string, string>("Authenticated Successfully", requestToken));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiResponse<string>(ex.Message));
            }
        }

        [HttpGet("historical")]
        public async Task<IActionResult> GetHistorical(
           [FromQuery] string scriptCode,
           [FromQuery] string exchange,
           [FromQuery] string timeframe,
           [FromQuery] string fromDate,
           [FromQuery] string toDate)
        {
            try
            {
                // All five query values are passed on as unparsed strings, and the service's
                // string result becomes the response body as it is.
                return Ok(await _service.GetHistoricalData(scriptCode, exchange, timeframe, fromDate, toDate));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiResponse<string>(ex.Message));
            }
        }

        [HttpGet("import")]
        public async Task<IActionResult> Import(
           [FromQuery] string scriptCode,
           [FromQuery] string exchange,
           [FromQuery] string timeframe,
           [FromQuery] string fromDate,
           [FromQuery] string toDate)
        {
            // The import is awaited with no try/catch, so an exception from it is not turned into
            // a 500 ApiResponse by this action.
            await _candleDataService.ImportCandlesDataAsync(scriptCode, exchange);
            return Ok("Import started");
        }

        [HttpGet("script")]
        public async Task<IActionResult> GetScript()
        {
            // Every argument is a fixed value, so this action resolves the same NIFTY call option
            // contract whatever the request holds.
            int scriptCode = await _service.ResolveOptionScripCode
                   (
                       stockName: "NIFTY",
                       strikePrice: 25100,
                       optionType: "CE",
                       expiry: new DateTime(2026, 1, 27),
                       segment: "nse_fo"
                   );

            return Ok("Script Code : " + scriptCode);
        }

        [HttpGet("marketfeed")]
        public async Task<IActionResult> GetMarketFeed(
            [FromQuery] string scriptCode,
            [FromQuery] string exchange,
            [FromQuery] string exchangeType,
            [FromQuery] string expiryDate)
        {
            try
            {
                // Builds a feed request for one scrip. Convert.ToInt32 returns 0 for a null
                // scriptCode and throws FormatException for text such as "abc", which the catch
                // turns into a 500. LastRequestTime comes from the server's local clock.
                var orderInfo = new OrderInfo
                {
                    MarketFeedData = new List<MarketFeedDataListReq>
                    {
                        new MarketFeedDataListReq
                        {
                            Exch = exchange,
                            ExchType = exchangeType,
                            ScripCode = Convert.ToInt32(scriptCode),
                        }
                    },
                    LastRequestTime = DateTime.Now,
                    RefreshRate = "H"
                };

                return Ok(await _service.GetMarketFeed(orderInfo));
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiResponse<string>(ex.Message));
            }
        }

        [HttpPost("placeorder")]
        public async Task<IActionResult> PlaceOrder(PlaceOrderDto dto)
        {
            try
            {
                var result = await _orderService.PlaceOrderAsync(dto);

                // The OrderResult is the body in both cases: IsSuccess false gives 400 and true
                // gives 200, and only a thrown exception reaches the 500 branch.
                return !result.IsSuccess ? BadRequest(result) : Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiResponse<string>(ex.Message));
            }
        }

        [HttpPost("modifyorder")]
        public async Task<IActionResult> ModifyOrder(ModifyOrderDto dto)
        {
            try
            {
                // Uses the same 400/200/500 mapping as order placement.
                var result = await _orderService.ModifyOrderAsync(dto);

                return !result.IsSuccess ? BadRequest(result) : Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiResponse<string>(ex.Message));
            }
        }

        [HttpPost("cancelorder")]
        public async Task<IActionResult> CancelOrder(CancelOrderDto dto)
        {
            try
            {
                // Cancellation follows that mapping too.
                var result = await _orderService.CancelOrderAsync(dto);

                return !result.IsSuccess ? BadRequest(result) : Ok(result);
            }
            catch (Exception ex)
            {
                return StatusCode(500, new ApiResponse<string>(ex.Message));
            }
        }
    }
}
