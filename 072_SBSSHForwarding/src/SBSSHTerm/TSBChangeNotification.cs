namespace SBSSHTerm {
  /// <summary>
  /// Holds the callback to run when a change is announced.
  /// </summary>
  internal class TSBChangeNotification {
    public SBUtils.TNotifyEvent E;
  }
}
