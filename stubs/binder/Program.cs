// Stand-in for the program that exeFile in src/updater.cs names: the updater installs and starts it,
// and it only prints that it started and in which folder.
using System;

namespace binder
{
    class Program
    {
        static void Main()
        {
            Console.WriteLine($"Заглушка запущена в {Environment.CurrentDirectory}");
        }
    }
}
