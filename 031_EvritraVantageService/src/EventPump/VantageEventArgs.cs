/*
 * Wraps an event together with one of its hashes: either one argument object per hash, or only the
 * first.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.VantageService.EventPump
{
  public class VantageEventArgs
  {
    /// <summary>
    /// Private, so instances come only from the two factory methods.
    /// </summary>
    private VantageEventArgs() { }

    public Event Event { get; set; }

    public string EventHash { get; set; }

    public static IEnumerable<VantageEventArgs> CreateEventArgs(Event ev)
    {
      // Select is lazy, so each enumeration of the result builds new instances.
      return ev.GetEventHashes().Select(eventHash =>
      {
        return new VantageEventArgs
        {
          Event = ev,
          EventHash = eventHash
        };
      });
    }

    public static VantageEventArgs CreateEventArg(Event ev)
    {
      // Returns null if the event reports no hashes.
      return ev.GetEventHashes().Select(eventHash =>
      {
        return new VantageEventArgs
          {
            Event = ev,
            EventHash = eventHash
          };
      }).FirstOrDefault();
    }
  }
}
