// Stand-in for the app's back-end server (see Server.cs). Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:5080 [--data FILE]
Backend.Server.Build(args).Run();
