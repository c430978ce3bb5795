// Starts the MCP server on the stand-in host: dotnet run --project stubs/Example -- --urls http://127.0.0.1:5100
await NINA.Example.SimulatedHost.Build(args).RunAsync();
