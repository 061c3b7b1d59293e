using UnityEngine;

/// <summary>
/// Plays Unity's part: loads scene 0, then passes on one host event a line from standard input.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scene0.Register();
        EngineHost.LoadScene(0);
        string line;
        while ((line = System.Console.ReadLine()) != null)
        {
            Commands.Run(line);
        }
    }
}
