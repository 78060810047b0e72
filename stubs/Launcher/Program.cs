// The start: does the phone's part for the app. It starts the app's launcher activity as the icon would,
// then reads the user's commands on standard input (one a line, see README.md) and prints the screen after
// each, once the app is quiet. The app's data folder is RALTATOR_DATA (default ~/.raltator).
using AndroidHost;

string dataFolder = Environment.GetEnvironmentVariable("RALTATOR_DATA")
    ?? Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? ".", ".raltator");
// The app writes to standard output too, at times without ending its line: each screen starts on a line of its own.
var output = new LineWriter(Console.Out);
Console.SetOut(output);
var phone = new Phone(typeof(RaltaTor.Resource).Assembly, dataFolder);

Console.WriteLine("RaltaTor on the host phone (data in " + Phone.DataFolder + "). Commands: start, screen, type, done, click, item, scroll, dialog, back, tab, push, notification, quit.");
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "" || line.StartsWith("#")) continue;
    string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string command = words[0];
    string arg = words.Length > 1 ? words[1] : null;
    string rest = words.Length > 2 ? words[2] : null;
    if (command == "quit") break;
    Console.WriteLine("> " + line);
    try
    {
        switch (command)
        {
            case "start":
                phone.Start(line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1)
                    .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : ""));
                break;
            case "screen":
                phone.RunUntilQuiet();
                break;
            case "type":
                phone.Type(Need(arg), rest ?? "");
                break;
            case "done":
                phone.Done(Need(arg));
                break;
            case "click":
                phone.Click(Need(arg), rest == null ? 0 : int.Parse(rest));
                break;
            case "item":
                phone.Item(Need(arg), int.Parse(Need(rest)));
                break;
            case "scroll":
                phone.Scroll(Need(arg));
                break;
            case "dialog":
                phone.Dialog(line.Substring(line.IndexOf(' ') + 1).Trim());
                break;
            case "back":
                phone.Back();
                break;
            case "tab":
                phone.Tab(int.Parse(Need(arg)));
                break;
            case "push":
                // KEY=VALUE words; a word without '=' goes on with the value before it ("message=Seu pedido saiu").
                var data = new Dictionary<string, string>();
                string key = null;
                foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1))
                {
                    if (word.Contains('=')) data[key = word.Split('=', 2)[0]] = word.Split('=', 2)[1];
                    else data[key ?? throw new HostException("push takes KEY=VALUE words")] += " " + word;
                }
                phone.Push(data);
                break;
            case "notification":
                phone.Notification(int.Parse(Need(arg)));
                break;
            default:
                Console.WriteLine("error: unknown command " + command);
                continue;
        }
    }
    catch (Exception e) when (e is HostException || e is FormatException)
    {
        Console.WriteLine("error: " + e.Message);
    }
    if (!output.AtLineStart) Console.WriteLine();
    Console.Write(phone.Screen());
}

static string Need(string value) => value ?? throw new HostException("the command needs more words (see README.md)");

/// <summary>Standard output that knows whether the last thing written ended its line.</summary>
sealed class LineWriter(TextWriter output) : TextWriter
{
    public bool AtLineStart { get; private set; } = true;

    public override System.Text.Encoding Encoding => output.Encoding;

    public override void Write(char value)
    {
        output.Write(value);
        AtLineStart = value == '\n';
    }

    public override void Write(string value)
    {
        output.Write(value);
        if (!string.IsNullOrEmpty(value)) AtLineStart = value.EndsWith('\n');
    }
}
