/*
 * Holds keys found inserted, removed or modified between old and new config maps, which each
 * UpdateRoll acts on.
 */
using System.Collections.Generic;

namespace Evritra.VantageService.ConfigService.Algorithm.Diff
{
    public class GeneralDiff
    {
        public List<string> Inserted { get; } = new List<string>();
        public List<string> Removed { get; } = new List<string>();
        public List<string> Modified { get; } = new List<string>();
    }
}
