/*
 * Holds categories and per-scale category statistics in memory. A loader fills it through
 * AddCategory and AddResult, and readers see the same lists through the properties, so items added
 * later also appear in sequences already handed out.
 */
using System;
using System.Collections.Generic;

namespace Calranex.Pulse.Data
{
  internal class PulseTestData
  {
    #region Fields

    private List<DataCategory> categories = new List<DataCategory>();
    private List<CategoryStatistics> dailyResults = new List<CategoryStatistics>();
    private List<CategoryStatistics> monthlyResults = new List<CategoryStatistics>();
    private List<CategoryStatistics> yearlyResults = new List<CategoryStatistics>();

    #endregion

    #region Properties

    public IEnumerable<DataCategory> Categories { get { return categories; } }
    public IEnumerable<CategoryStatistics> DailyResults { get { return dailyResults; } }
    public IEnumerable<CategoryStatistics> MonthlyResults { get { return monthlyResults; } }
    public IEnumerable<CategoryStatistics> YearlyResults { get { return yearlyResults; } }

    #endregion

    public void AddCategory(DataCategory category)
    {
      if (category == null)
        throw new ArgumentNullException("category");

      categories.Add(category);
    }

    /// <summary>
    /// Routes each result to exactly one list by its scale. A null result, or a scale other than
    /// Daily, Monthly or Yearly, throws before anything is stored.
    /// </summary>
    public void AddResult(CategoryStatistics result, DataScale scale)
    {
      if (result == null)
        throw new ArgumentNullException("result");

      switch (scale)
      {
        case DataScale.Daily:
          dailyResults.Add(result);
          break;

        case DataScale.Monthly:
          monthlyResults.Add(result);
          break;

        case DataScale.Yearly:
          yearlyResults.Add(result);
          break;

        default:
          throw new ArgumentException("scale");
      }
    }
  }
}
