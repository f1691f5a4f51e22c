/*
 * Reads one XML document and fills a PulseTestData from it. Categories and their subcategories
 * come first, then results from the Daily, Monthly and Yearly sections, each parsed by GetResult
 * and added under the matching scale. The reader is called once per Load. A bad attribute or a
 * missing section stops loading by throwing, and whatever was already added stays in testData.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Calranex.Pulse.Data
{
  internal class XmlDataLoader : IDataLoader
  {
    private IXmlFileReader reader;

    public XmlDataLoader(IXmlFileReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      this.reader = reader;
    }

    public void Load(PulseTestData testData)
    {
      if (testData == null)
        throw new ArgumentNullException("testData");

      XElement document = reader.Read();

      #region Categories

      // Elements on a sequence yields nothing when Categories is absent, so a document with no
      // categories loads without error, unlike the Results sections below.
      IEnumerable<XElement> categoryNodes =
          document
          .Elements("Categories")
          .Elements("Category");

      foreach (XElement categoryNode in categoryNodes)
      {
        TransmissionCategory transmissionCategory = (TransmissionCategory)
                               Enum.Parse(
                                 typeof(TransmissionCategory),
                                 categoryNode.Attribute("TransmissionCategory").Value);

        // Descendants flattens Category elements at any depth under Subcategories into one list.
        // Each one gets the parent's transmission category rather than one of its own.
        IEnumerable<DataCategory> subcategories =
           categoryNode
           .Elements("Subcategories")
           .Descendants()
           .Where(
             (e) => e.Name == "Category")
           .Select(
              (e) =>
                new DataCategory()
                {
                  Name = e.Attribute("Name").Value,
                  CategoryType = transmissionCategory
                });

        // ToArray runs the lazy subcategory query once here, so Subcategories holds a fixed array.
        DataCategory category =
          new DataCategory()
          {
            Name = categoryNode.Attribute("Name").Value,
            CategoryType = transmissionCategory,
            Subcategories = subcategories.ToArray()
          };

        testData.AddCategory(category);
      }
      #endregion

      #region Results

      #region Daily

      // Element returns null when Results or Daily is missing, and calling Descendants on that
      // throws, so all three sections must be present. Result elements are taken at any depth.
      IEnumerable<XElement> dailyResultNodes =
        document
        .Element("Results")
        .Element("Daily")
        .Descendants()
        .Where((e) => e.Name == "Result");

      foreach (XElement resultNode in dailyResultNodes)
      {
       CategoryStatistics result = GetResult(resultNode);
       testData.AddResult(result, DataScale.Daily);
      }

      #endregion

      #region Monthly

      IEnumerable<XElement> monthlyResultNodes =
        document
        .Element("Results")
        .Element("Monthly")
        .Descendants()
        .Where((e) => e.Name == "Result");

      foreach (XElement resultNode in monthlyResultNodes)
      {
        CategoryStatistics result = GetResult(resultNode);
        testData.AddResult(result, DataScale.Monthly);
      }

      #endregion

      #region Yearly

      IEnumerable<XElement> yearlyResultNodes =
        document
        .Element("Results")
        .Element("Yearly")
        .Descendants()
        .Where((e) => e.Name == "Result");

      foreach (XElement resultNode in yearlyResultNodes)
      {
        CategoryStatistics result = GetResult(resultNode);
        testData.AddResult(result, DataScale.Yearly);
      }

      #endregion

      #endregion
    }

    /// <summary>
    /// Every attribute must exist, because Attribute returns null and reading Value from it throws.
    /// Enum.Parse throws on unknown names, and DateTime.Parse and long.Parse use the current
    /// culture.
    /// </summary>
    private CategoryStatistics GetResult(XElement resultNode)
    {
      return
        new CategoryStatistics()
        {
          Category =
            (TransmissionCategory)Enum.Parse(
            typeof(TransmissionCategory),
            resultNode.Attribute("Category").Value),

          Period =
            (DataPeriod)Enum.Parse(typeof(DataPeriod), resultNode.Attribute("Period").Value),

          StartDate =
            DateTime.Parse(resultNode.Attribute("Date").Value),

          UserBytes =
            long.Parse(resultNode.Attribute("DataBytes").Value),

          WorldAverageBytes =
            long.Parse(resultNode.Attribute("AverageDataBytes").Value)
        };
    }
  }
}
