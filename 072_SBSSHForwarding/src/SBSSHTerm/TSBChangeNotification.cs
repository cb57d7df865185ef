/*
 * Wraps a TNotifyEvent field, E, in an internal partial class.
 */
namespace SBSSHTerm {
  internal partial class TSBChangeNotification {
    /// <summary>
    /// Public, yet reachable only within this assembly because the class is internal.
    /// </summary>
    public SBUtils.TNotifyEvent E;
  }
}
