/*
 * Plays the game in a console, printing the screen after each typed line until input ends.
 */
using System;

Scene scene = new Scene();
Console.WriteLine("Type a level number, left, right, drag N, drop, click, balancer or menu.");
Console.WriteLine(scene.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    scene.Type(line);
    Console.WriteLine(scene.Screen());
}
