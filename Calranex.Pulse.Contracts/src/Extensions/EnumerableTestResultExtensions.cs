/*
 * Runs an action on each test result right away and hands back the same sequence, so calls can be
 * chained.
 */
using System;
using System.Collections.Generic;

namespace Calranex.Pulse.Extensions
{
	public static class EnumerableTestResultExtensions
	{
		public static IEnumerable<TestResult> ForEach(this IEnumerable<TestResult> results, Action<TestResult> action)
		{
			if (results == null) throw new ArgumentNullException("results");
			if (action == null) throw new ArgumentNullException("action");
			foreach (TestResult result in results)
			{
				action(result);
			}
			// Returns the original sequence, not a copy, so a lazy source is enumerated again by
			// the next reader.
			return results;
		}
	}
}
