// Stand-in for the real Highway update server, written for this project so the updater can be run
// without it. It answers the requests documented at the top of Highway.Updater/src/UpdateChecker.cs,
// offering the version and file given on the command line, on loopback only:
//   dotnet run --project stubs/UpdateServer -- --version 2.0.0 --file path/to/file [--port 8040]
using System.Net;
using System.Text.Json;

string? version = null;
string? file = null;
var port = 8040;

for (var i = 0; i + 1 < args.Length; i += 2) {
    switch (args[i]) {
        case "--version": version = args[i + 1]; break;
        case "--file": file = args[i + 1]; break;
        case "--port": port = int.Parse(args[i + 1]); break;
    }
}

if (version == null || file == null) {
    Console.Error.WriteLine("Usage: UpdateServer --version <version> --file <path> [--port <port>]");
    return 1;
}

using var listener = new HttpListener();
listener.Prefixes.Add($"http://localhost:{port}/");
listener.Start();
Console.WriteLine($"Offering version {version} ({file}) on http://localhost:{port}/");

while (true) {
    var context = await listener.GetContextAsync();
    var request = context.Request;
    var response = context.Response;
    Console.WriteLine($"{request.HttpMethod} {request.Url?.AbsolutePath} ({request.UserAgent})");

    switch (request.HttpMethod, request.Url?.AbsolutePath) {
        case ("POST", "/api/version"):
            using (var body = JsonDocument.Parse(request.InputStream)) {
                Console.WriteLine($"Client reports version {body.RootElement.GetProperty("version")}");
            }
            response.StatusCode = (int)HttpStatusCode.NoContent;
            break;
        case ("GET", "/api/version/latest"):
            response.ContentType = "application/json";
            await response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(new { version }));
            break;
        case ("GET", "/api/updater"):
            response.ContentType = "application/octet-stream";
            await response.OutputStream.WriteAsync(await File.ReadAllBytesAsync(file));
            break;
        default:
            response.StatusCode = (int)HttpStatusCode.NotFound;
            break;
    }

    response.Close();
}
