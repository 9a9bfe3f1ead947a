/*
 * Serves GET api/Simulator/nifty50 and returns the candle list from ISimulatorService as the body,
 * called synchronously and without error handling.
 */
using Microsoft.AspNetCore.Mvc;
using MktProApi.Models;
using MktProApi.Services.Interfaces;

namespace MktProApi.Controllers
{
    [ApiController]
    [Route("api/[controller]")]
    public class SimulatorController : ControllerBase
    {
        private readonly ISimulatorService _service;

        public SimulatorController(ISimulatorService service)
        {
            _service = service;
        }

        [HttpGet("nifty50")]
        public IActionResult GetNifty50()
        {
            return Ok(_service.GetNifty50Candles());
        }
    }
}
