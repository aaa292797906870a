// Starts the stand-in for Google's servers on 127.0.0.1:
// dotnet run --project stubs/GoogleServer -- PORT CLIENT_ID:CLIENT_SECRET [CLIENT_ID:CLIENT_SECRET ...]
using System;
using System.Linq;
using System.Threading;

var clients = args.Skip(1).Select(client => client.Split(':', 2)).ToDictionary(pair => pair[0], pair => pair[1]);
using var server = new Stubs.GoogleServer(int.Parse(args[0]), clients);
Console.WriteLine("Google stand-in listening on " + server.BaseUri);
Thread.Sleep(Timeout.Infinite);
