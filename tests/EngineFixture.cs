using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The engine stand-in is one static frame loop: tests that drive it run one at a time, in a fixed
// order (test classes by name, then tests by name), so that a run is the same every time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.ByNameOrderer", "Tests")]
[assembly: TestCaseOrderer("Tests.ByNameOrderer", "Tests")]

namespace Tests
{
    internal static class ThreadPoolSetup
    {
        // Managers under test run loops on the thread pool (scoring, loading) next to the code's own
        // parallel reads: enough pool threads from the start that one never waits for another.
        // The panorama upload loop of each scene's GlobalManager spins on a pool thread until the program
        // quits: a new scene stops the loops of the one before, as the end of that program run would,
        // and a destroyed one (a second GlobalManager, a test's own) stops its loop.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            UnityEngine.EngineLoop.BeforeReset += () =>
            {
                foreach (var loop in UnityEngine.Object.FindObjectsOfType<Script.Pov.PovRenderingLoop>(true)) loop.Stop();
            };
            UnityEngine.EngineLoop.BehaviourDestroyed += behaviour => (behaviour as Script.Pov.PovRenderingLoop)?.Stop(); // a destroyed scene object's loop too
        }
    }

    public class ByNameOrderer : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName, System.StringComparer.Ordinal);

        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => t.DisplayName, System.StringComparer.Ordinal);
    }
}
