using System;

/// <summary>
/// Starts the program as the Unity player would and feeds it the commands typed on standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        var host = Host.Start();
        host.Run(Console.In, Console.Out);
    }
}
