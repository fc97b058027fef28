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
    public class ByNameOrderer : ITestCollectionOrderer, ITestCaseOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName, System.StringComparer.Ordinal);

        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(t => t.DisplayName, System.StringComparer.Ordinal);
    }
}
