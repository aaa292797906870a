// The library's example: signs a person in and prints their name and their own live broadcasts.
// dotnet run --project example -- CLIENT_ID CLIENT_SECRET [SERVER]
// SERVER is the address of the stand-in for Google's servers, e.g. http://127.0.0.1:8080/
using System;
using GoogleServicesAPI;
using GoogleServicesAPI.YouTube;

if (args.Length > 2)
{
    GoogleAuth.OAuthServerUri = new Uri(new Uri(args[2]), "o/oauth2/");
    GoogleAuth.ServiceBaseUri = new Uri(args[2]);
}

var client = new YouTubeClient(args[0], args[1]);
Console.WriteLine("Open this link, sign in, and paste the code that the page shows:");
Console.WriteLine(client.GetAuthorizationUri());
Console.Write("Code: ");
if (!client.Authorize(Console.ReadLine()?.Trim()))
{
    Console.WriteLine("Sign-in failed: " + client.LastException?.Message);
    return 1;
}

Console.WriteLine("Signed in as " + client.GoogleProfile.DisplayName);
var broadcasts = client.GetOwnedLiveBroadcasts();
if (broadcasts == null)
{
    Console.WriteLine("Listing broadcasts failed: " + client.LastException?.Message);
    return 1;
}
Console.WriteLine("Your live broadcasts:");
foreach (var broadcast in broadcasts)
    Console.WriteLine("- " + broadcast.Snippet.Title);
return 0;
