using System;
using System.Collections.Generic;
using System.Linq;

namespace Calranex.Pulse.Data
{
  /// <summary>
  /// Contains event data for the 
  /// <see cref="IDataService.GetDataCategoriesCompleted"/> event.
  /// </summary>
  public class DataCategoryEventArgs : EventArgs
  {
    private DataCategory[] categories;
    private object userData;
    private Exception ex;

    /// <summary>
    /// Gets an object containing the data categories for the event.
    /// </summary>
    public IEnumerable<DataCategory> Categories
    {
      get
      {
        // Rethrows the stored exception, replacing its original stack trace.
        if (ex != null)
          throw ex;

        return categories;
      }
    }

    public bool HasError { get { return ex != null; } }

    /// <summary>
    /// Gets the user state object that was passed to the 
    /// <see cref="IDataService.GetDataCategoriesAsync"/> method.
    /// </summary>
    public object UserData { get { return userData; } }

    /// <summary>
    /// Initializes a new instance of the 
    /// <see cref="DataCategoryEventArgs"/> class.
    /// </summary>
    /// <param name="categories">The result of the operation.</param>
    /// <param name="userData">
    /// A user defined value that was passed to the operation.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// <para><paramref name="categories"/> is null.</para>
    /// </exception>
    public DataCategoryEventArgs(IEnumerable<DataCategory> categories, object userData)
    {
      if (categories == null)
        throw new ArgumentNullException("categories");

      // Copied to an array so every handler sees the same snapshot, even if the source sequence is
      // lazy or changes later.
      this.categories = categories.ToArray();
      this.userData = userData;
    }

    /// <summary>
    /// Initializes a new instance of the 
    /// <see cref="DataCategoryEventArgs"/> class.
    /// </summary>
    /// <param name="exception">The result of the operation.</param>
    /// <param name="userData">
    /// A user defined value that was passed to the operation.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// <para><paramref name="exception"/> is null.</para>
    /// </exception>
    public DataCategoryEventArgs(Exception exception, object userData)
    {
      // An error instance has no categories; Categories throws and never returns null.
      if (exception == null)
        throw new ArgumentNullException("exception");

      ex = exception;
      this.userData = userData;
    }
  }
}
