using MktProApi.Infrastructure;
using MktProApi.Models;
using MktProApi.Repositories;
using MktProApi.Repositories.Interfaces;
using MktProApi.Services;
using MktProApi.Services.Interfaces;

var builder = WebApplication.CreateBuilder(args);

// The controllers and services make their own checks: a non-nullable string is not taken as a
// required field (the callback answers a missing RequestToken itself).
builder.Services.AddControllers(options =>
    options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);
builder.Services.Configure<FivePaisaConfig>(builder.Configuration.GetSection("FivePaisa"));

// FivePaisaService keeps its access token and HttpClient between requests, so it and what it
// depends on live as long as the program.
if (builder.Configuration["Database"] == "MariaDb")
{
    // The SQL Server stand-in (stubs/sqlserver).
    builder.Services.AddSingleton<IDbConnectionFactory, MariaDbConnectionFactory>();
}
else
{
    builder.Services.AddSingleton<IDbConnectionFactory, DbConnectionFactory>();
}
builder.Services.AddSingleton<IOrderRepository, OrderRepository>();
builder.Services.AddSingleton<IFivePaisaService, FivePaisaService>();
builder.Services.AddScoped<IOrderService, OrderService>();
builder.Services.AddScoped<ICandleDataService, CandleDataService>();
builder.Services.AddScoped<ISimulatorService, SimulatorService>();

var app = builder.Build();

app.MapControllers();

app.Run();
