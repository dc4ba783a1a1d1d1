using System.Collections.Generic;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

// The engine stand-in's frame loop and the game's singletons are static, so the tests run one at a time, and the jobs'
// run of the program comes first, before the other tests leave the game's static state behind.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("JobsFirst", "Tests")]

public class JobsFirst : ITestCollectionOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
	{
		return collections.OrderBy(c => c.DisplayName != "Jobs").ThenBy(c => c.DisplayName);
	}
}
