// The host program: does the Android host's part (starts MainApplication, then MainActivity) and no more.
// It shows the current page as text and takes typed touches; `help` lists them.
using MauiApp6.Host;

const string help = """
    tap TEXT|NAME [@ ROW]    tap a button, switch, card, list row, swipe or toolbar item (inside the row showing ROW)
    type TEXT|NAME = TEXT    type into an entry (found by name, placeholder or the label before it)
    enter TEXT|NAME          press return in an entry
    pick TEXT                pick the list row that shows the text
    select NAME = ITEM       choose an item in a picker (a date yyyy-MM-dd in a date picker)
    answer BUTTON|TEXT       answer the open alert, action sheet or prompt
    back                     Android's Back key
    weight KG                set the weight on the scale
    show | help | quit
    """;

var driver = AppDriver.Start();
Console.WriteLine(driver.Screen());
while (Console.ReadLine() is { } line)
{
    var command = line.Trim().Split(' ', 2);
    var argument = command.Length > 1 ? command[1].Trim() : "";
    var (left, right) = argument.Split('=', 2) is [var l, var r] ? (l.Trim(), r.Trim()) : (argument, "");
    try
    {
        switch (command[0].ToLowerInvariant())
        {
            case "tap" when argument.Split('@', 2) is [var target, var row]: driver.Tap(target.Trim(), row.Trim()); break;
            case "tap": driver.Tap(argument); break;
            case "type": driver.Type(left, right); break;
            case "enter": driver.Enter(argument); break;
            case "pick": driver.Pick(argument); break;
            case "select": driver.Select(left, right); break;
            case "answer": driver.Answer(argument); break;
            case "back": driver.Back(); break;
            case "weight": AppDriver.SetWeight(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "show" or "": driver.Settle(); break;
            case "quit" or "exit": return;
            default: Console.WriteLine(help); continue;
        }
    }
    catch (Exception e) { Console.WriteLine("! " + e.Message); }
    if (driver.Application.Finished) return;
    Console.WriteLine(driver.Screen());
}
