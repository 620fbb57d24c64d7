// Stand-in for the phone itself (Android and MAUI's renderer): the phone host. It starts the app, prints its first
// screen and the screen once start-up is done, then runs one command a line from standard input and prints the screen
// after each, until "quit".
// Usage: Phone [--data DIR] (the phone's storage; default ~/.symeria-phone).
using PhoneHost;

var data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".symeria-phone");
for (var i = 0; i < args.Length - 1; i++)
{
    if (args[i] == "--data")
    {
        data = args[i + 1];
    }
}

using var runner = new CommandRunner(data);
Console.WriteLine(runner.FirstScreen);
Console.WriteLine();
Console.WriteLine(runner.Run(""));
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    Console.WriteLine();
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + line);
    }
    Console.WriteLine(runner.Run(line));
}
