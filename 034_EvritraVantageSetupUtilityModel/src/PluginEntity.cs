/*
 * Treats two plugins as equal by name alone, compared case-insensitively with invariant culture,
 * so Version plays no part in equality.
 */
using System;


namespace Evritra.Vantage.SetupUtility.Model
{
    public class PluginEntity : IEquatable<PluginEntity>
    {
        public string Name { get; set; }
        public Version Version { get; set; }

        public bool Equals(PluginEntity other)
        {
            return other != null && Name.Equals(other.Name, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same comparer as Equals so that equal names hash alike; a null Name hashes
            // to 0.
            return Name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name);
        }
    }
}
