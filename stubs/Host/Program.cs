// The program's start in place of the phone: the headless platform, then App, then typed commands (stdin or a pipe).
using System;
using POST;
using POST.Host;

Headless.Init();
Headless.Run(() => new App().SendStart());
Headless.Settle();
Console.WriteLine(Screen.Render());
Console.WriteLine("(" + Screen.Help + ")");
while (true)
{
	if (!Console.IsInputRedirected) Console.Write("> ");
	var line = Console.ReadLine();
	if (line == null || line.Trim() == "quit") break;
	if (Console.IsInputRedirected) Console.WriteLine("> " + line);
	Console.WriteLine(Screen.Do(line));
}
