// Stands in for the product's web service, which cannot be had here: starts the stand-in server.
using System;
using System.Threading;

namespace PribeMex.Server;

public static class Program
{
    /// <summary>
    /// The only argument is the address to listen on, e.g. http://127.0.0.1:5080/.
    /// </summary>
    public static void Main(string[] args)
    {
        new StubServer(args[0]).Start();
        Console.WriteLine($"Serving on {args[0]}; stop with Ctrl+C");
        Thread.Sleep(Timeout.Infinite);
    }
}
