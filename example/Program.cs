// The start: builds the scene, then reads one command a line until the user quits.
using System;

public static class Program
{
    public static void Main()
    {
        Host host = new Host();
        Console.Write(host.Show(string.Empty));
        string line;
        while (!host.HasQuit && (line = Console.ReadLine()) != null)
        {
            Console.Write(host.Execute(line));
        }
    }
}
