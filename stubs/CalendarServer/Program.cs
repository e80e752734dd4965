// Stand-in for the calendar servers: answers the requests the calendar parts send, computed from
// the JSON data file given with --data. Start: dotnet run --project stubs/CalendarServer --
// --data <file> --urls http://127.0.0.1:5080
CalendarServer.Build(args).Run();
