/*
 * Holds choice keys grouped by how their share changed between an old and a new choice map; Roll
 * and ReRoll read these lists.
 */
using System.Collections.Generic;

namespace Evritra.VantageService.ConfigService.Algorithm.Diff
{
    public class ChoiceDiff
    {
        public List<string> Inserted { get; } = new List<string>();
        public List<string> Removed { get; } = new List<string>();
        public List<string> Increased { get; } = new List<string>();
        public List<string> Decreased { get; } = new List<string>();
        public List<string> Untouched { get; } = new List<string>();
    }
}
