// The engine stand-in's state is static, as Unity's is: tests run one at a time, each from a fresh engine and save folder.
using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public static class Play
{
	// Loads a scene through the start's own scene loader (tests begin behind the licence screen) and runs its first frames.
	public static void Scene(string name)
	{
		EngineHost.Reset();
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Host.Setup(folder);
		Host.Load(name);
		Host.Settle();
	}
}
