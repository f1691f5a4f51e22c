using System;
using System.Net.NetworkInformation;
using System.ServiceModel;

namespace Calranex.Pulse.Data
{
  /// <summary>
  /// Contains event data for the 
  /// <see cref="IDataService.GetStatisticsCompleted"/> event.
  /// </summary>
  public class StatisticsEventArgs : EventArgs
  {
    private Statistics results;
    private object userData;
    private Exception ex;

    /// <summary>
    /// True when the operation failed; check this before reading Results, which rethrows the stored
    /// exception.
    /// </summary>
    public bool HasError { get { return ex != null; } }

    /// <summary>
    /// Gets a value indicating whether an error occurred because
    /// the computer is unable to make a connection to the Pulse
    /// service.
    /// </summary>
    public bool IsNetworkError
    {
      get
      {
        if (!HasError)
          return false;

        // A protocol error means the Pulse service was reached.

        if (ex is ProtocolException)
          return false;

        // The computer is not connected to any network.

        return !NetworkInterface.GetIsNetworkAvailable();
      }
    }

    /// <summary>
    /// Gets an object containing the statistics for the event.
    /// </summary>
    public Statistics Results
    {
      get
      {
        // Rethrowing resets the stored exception's stack trace to this point.
        if (ex != null)
          throw ex;

        return results;
      }
    }

    /// <summary>
    /// Gets the user state object that was passed to the 
    /// <see cref="IDataService.GetStatisticsAsync"/> method.
    /// </summary>
    public object UserData { get { return userData; } }

    /// <summary>
    /// Initializes a new instance of the 
    /// <see cref="StatisticsEventArgs"/> class.
    /// </summary>
    /// <param name="results">The result of the operation.</param>
    /// <param name="userData">
    /// A user defined value that was passed to the operation.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// <para><paramref name="results"/> is null.</para>
    /// </exception>
    public StatisticsEventArgs(Statistics results, object userData)
    {
      // Exactly one of results or ex is set, so HasError alone tells which constructor was used.
      if (results == null)
        throw new ArgumentNullException("results");

      this.results = results;
      this.userData = userData;
    }

    /// <summary>
    /// Initializes a new instance of the 
    /// <see cref="StatisticsEventArgs"/> class.
    /// </summary>
    /// <param name="exception">The result of the operation.</param>
    /// <param name="userData">
    /// A user defined value that was passed to the operation.
    /// </param>
    /// <exception cref="System.ArgumentNullException">
    /// <para><paramref name="exception"/> is null.</para>
    /// </exception>
    public StatisticsEventArgs(Exception exception, object userData)
    {
      if (exception == null)
        throw new ArgumentNullException("exception");

      ex = exception;
      this.userData = userData;
    }
  }
}
