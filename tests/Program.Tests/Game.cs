using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    // The engine stand-in is one process-wide world: each test starts from a cleared one.
    public abstract class Game
    {
        protected Game()
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "program-tests");
        }

        protected static GameObject Boot() { return global::Boot.Start(); }

        protected static string Type(string line) { return PlayerLoop.Execute(line); }
    }
}
