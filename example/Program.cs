// The start: `dotnet run --project example [scene.json]`, then input lines on stdin (see Host.Command).
using System;

class Program
{
	static void Main(string[] args)
	{
		string port = Environment.GetEnvironmentVariable("DATASERVER_PORT") ?? "8085";
		Host.Start(args.Length > 0 ? args[0] : null, "http://127.0.0.1:" + port + "/");
		Console.WriteLine(Host.Screen());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			Console.WriteLine("> " + line);
			bool running = Host.Command(line);
			Console.WriteLine(Host.Screen());
			if (!running) return;
		}
		Host.Command("quit");
	}
}
