// Stand-in server for TCast: `dotnet run --project stubs -- --urls http://127.0.0.1:5055`.
TCast.Stubs.StubServer.Build(args).Run();
