// Stand-in for the platform that runs the MAUI app: starts it, prints its screen, and takes commands on stdin
// (tap TEXT, type FIELD TEXT, size W H, quit) until the app quits or the input ends.
using LordaNia;
using MauiHost;

var screen = new TextScreen(MauiProgram.CreateMauiApp());
Console.WriteLine(screen.Render());
TextScreen.WaitForQuiet();
Console.WriteLine(screen.Render());
var input = Task.Run(() =>
{
    string? line;
    while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
    {
        if (line.Trim().Length == 0)
        {
            continue;
        }
        Console.WriteLine($"> {line}");
        if (!screen.Execute(line))
        {
            Console.WriteLine("(nothing took it)");
        }
        Console.WriteLine(screen.Render());
        if (screen.QuitRequested.IsCompleted)
        {
            return;
        }
    }
});
await Task.WhenAny(input, screen.QuitRequested);
Console.WriteLine(screen.QuitRequested.IsCompleted ? "(the app quit)" : "(end of input)");
