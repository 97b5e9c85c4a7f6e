using System;
using System.Net.Http;
using System.Threading;

namespace Prisalix.Services.Rest;

/// <summary>
/// Base of the REST connectors: one HttpClient whose base address is the site URL.
/// </summary>
public class Http2ClientConnector
{
    private const int RetryCount = 3;
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(1);

    protected HttpClient Client { get; }

    public Http2ClientConnector(string siteUrl)
    {
        Client = new HttpClient { BaseAddress = new Uri(siteUrl) };
    }

    /// <summary>
    /// Runs the call, and again after a short pause while it fails, up to RetryCount tries in all;
    /// the last failure is let through.
    /// </summary>
    protected void RetryApiAction(Action action)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception) when (attempt < RetryCount)
            {
                Thread.Sleep(RetryDelay);
            }
        }
    }
}
