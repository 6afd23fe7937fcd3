// Stands in for the DRATETIX backend's host process: `dotnet run --project stubs/Api -- --urls http://127.0.0.1:5080`.
namespace DRATETIX.Api
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = "http://127.0.0.1:5080";
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                    url = args[i + 1];
                else if (args[i].StartsWith("--urls=", StringComparison.Ordinal))
                    url = args[i].Substring("--urls=".Length);
            }
            using var host = Backend.Start(url);
            Console.WriteLine($"[DRATETIX.Api] listening on {url} (token header: {Backend.TokenHeader}); Ctrl+C stops it");
            host.WaitForShutdown();
        }
    }
}
