// The device stand-in as a console program: it starts the app (stubs/Device/Phone.cs), prints the screen, and then
// runs one command per line from standard input, printing the screen after each (under tmux or with commands piped
// in). Type "help" for the commands; end of input or "quit" turns the phone off.
using System;
using ValleTo.Device;

var phone = Phone.Start();
Console.WriteLine(phone.Screen());
while (true)
{
    if (!Console.IsInputRedirected)
        Console.Write("> ");
    var line = Console.ReadLine();
    if (line == null || line.Trim() == "quit")
        break;
    if (line.Trim() == "help")
    {
        Console.WriteLine("tap N | type N TEXT | del N | pick N ITEM | back | home | launch | set location LAT LNG | photo PATH | grant PERMISSION | deny PERMISSION");
        Console.WriteLine("sms | notifications | tap-notification N | push key=value ... | wait SECONDS | screen | log | quit");
        continue;
    }
    if (Console.IsInputRedirected)
        Console.WriteLine("> " + line);
    try
    {
        Console.WriteLine(phone.Run(line));
    }
    catch (TimeoutException e)
    {
        Console.WriteLine("[system] " + e.Message);
    }
}
