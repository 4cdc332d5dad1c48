// The start: builds the scene, lets GameManager start the program, then reads one command a line
// from standard input and prints the game after each.
using System;

public static class Program
{
    public static void Main(string[] args)
    {
        int seed;
        if (args.Length == 2 && args[0] == "--seed" && int.TryParse(args[1], out seed))
            UnityEngine.Random.InitState(seed);

        DiceScene scene = DiceScene.Build();
        Console.WriteLine(scene.Describe());

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (scene.Execute(line))
                Console.WriteLine(scene.Describe());
            else
                Console.WriteLine(DiceScene.Usage);
        }
    }
}
