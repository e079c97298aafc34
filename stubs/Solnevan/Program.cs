// Solnevan: a stand-in for the app's real back-end. Run: dotnet run --project stubs/Solnevan -- --urls http://127.0.0.1:5080 [--data FILE] [--outbox DIR]
namespace Solnevan;

internal static class Program
{
    static void Main(string[] args)
    {
        var app = Server.Build(args);
        app.Lifetime.ApplicationStarted.Register(() =>
            Console.WriteLine($"Solnevan listening on {string.Join(", ", app.Urls)}; outbox {app.GetState().OutboxPath}"));
        app.Run();
    }
}
