/*
 * Hosts the MVC site, registers HttpClient, binds ApiSettings from configuration, and maps default
 * routes.
 */
using IxdeTec.UI.Models;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
builder.Services.AddHttpClient();
builder.Services.Configure<ApiSettings>(builder.Configuration.GetSection("ApiSettings"));

var app = builder.Build();

app.MapDefaultControllerRoute();

app.Run();
