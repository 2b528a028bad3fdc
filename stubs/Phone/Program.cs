// The phone, as a console: launches the app through stubs/Android, then shows the page as text and
// takes the user's touches and the phone's events as typed commands. What the app shows stays its own.
using System.Reflection;
using Android.Stub;

Phone.Launch(Assembly.Load(args.FirstOrDefault() ?? "ElbeDex.CallerId"));
Console.WriteLine("commands: screen, type NAME TEXT, tap NAME|TEXT, pick N, answer yes|no, ring NUMBER, boot, network on|off, notifications, quit");
Settle();
Console.Write(Screen.Render());
while (Console.ReadLine() is string line)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string rest = line.Trim().Substring(words[0].Length).Trim();
    try
    {
        switch (words[0])
        {
            case "screen": Console.Write(Screen.Render()); break;
            case "type": Screen.Type(words[1], words.Length > 2 ? words[2] : ""); break;
            case "tap": Screen.Tap(rest); break;
            case "pick": Screen.Pick(int.Parse(rest)); break;
            case "answer": Phone.Answer(rest == "yes"); break;
            case "ring": Phone.Ring(rest); break;
            case "boot": Phone.Boot(); break;
            case "network": Phone.SetNetwork(rest == "on"); break;
            case "notifications": foreach (var (id, text) in Phone.Notifications) Console.WriteLine($"{id}: {text}"); break;
            case "quit": Phone.Quit(); return;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
    }
    catch (Exception ex) when (ex is ArgumentException or IndexOutOfRangeException or FormatException or InvalidOperationException)
    {
        Console.WriteLine(ex.Message);
    }
    Settle();
}

// What a touch starts (a request, a dialog) gets a moment to show before the next command.
static void Settle() => Thread.Sleep(700);
