// Stand-in for the booking portal that the app shows, which can't be had here. It answers the
// requests the app and its web view send, also when they come through it as an HTTP proxy, so the
// addresses keep the portal's own domain.
using System;
using System.IO;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

var app = WebApplication.Create(args);

// Every page sets the cookie page to its path, so the cookie changes between two pages.
app.Use((context, next) =>
{
    context.Response.Cookies.Append("page", context.Request.Path, new CookieOptions { Path = "/" });
    return next(context);
});

app.MapGet("/Account/ping", () => Results.Ok());
app.MapGet("/api/NotificationsApi/GetOpenUriList", () =>
    Results.Text(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "OpenUriList.json")), "application/json"));
app.MapGet("/Account/AndroidClient", (string CarmelID, string version, string url) =>
    Page($"AndroidClient CarmelID={CarmelID} version={version} url={url}"));
app.MapGet("/{**path}", (HttpContext context) => Page(context.Request.Path));

app.Run();

static IResult Page(string title) =>
    Results.Content($"<html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body></body></html>", "text/html");
