// The host program: does the Android host's part (creates the app) and no more.
var app = MauiApp6.MauiProgram.CreateMauiApp();
Console.WriteLine("MauiApp built");
