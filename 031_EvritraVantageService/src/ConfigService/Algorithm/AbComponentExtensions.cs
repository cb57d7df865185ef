/*
 * Keeps each component's chosen version stable across config updates for A/B rollouts. UpdateRoll
 * edits the caller's map of picks in place. It drops removed keys, rolls inserted ones, passes
 * modified ones through Roll with their old config and previous pick, and then re-checks every
 * pick against the new choice list. Roll draws through NewRoll, ReRoll and DiceBox. GetService and
 * GetAddin turn a chosen version into a download description.
 */
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.ConfigService.Algorithm.Diff;
using Evritra.VantageService.ConfigService.Algorithm.Roll;
using Evritra.VantageService.ConfigService.Entity;
using Evritra.VantageService.Utilities.Addin;

namespace Evritra.VantageService.ConfigService.Algorithm
{
    public static class AbComponentExtensions
    {
        /// <summary>
        /// Keys choices by Version, so a later entry with the same Version replaces an earlier one,
        /// and a null Version makes the indexer throw ArgumentNullException. A null component or
        /// null Choices gives null, not an empty map.
        /// </summary>
        public static Dictionary<string, VersionChoice> GetVersionChoices(this AbRollOutComponent component)
        {
            if (component?.Choices == null)
            {
                return null;
            }

            var s = new Dictionary<string, VersionChoice>();

            foreach (var versionChoice in component.Choices)
            {
                s[versionChoice.Version] = versionChoice;
            }

            return s;
        }

        /// <summary>
        /// After this runs, no key absent from newVal remains in choices. A pick may be null when
        /// the roll lands on an unallocated slot or when the component has no choices.
        /// </summary>
        public static void UpdateRoll(this Dictionary<string, AbRollOutComponent> newVal, Dictionary<string, AbRollOutComponent> oldVal,
            Dictionary<string, string> choices)
        {
            var diff = DiffHelper.GetGeneralDiff(newVal, oldVal, choices.Keys.ToArray());

            // removed subscription
            foreach (var removed in diff.Removed)
            {
                choices.Remove(removed);
            }
            // new subscription
            foreach (var inserted in diff.Inserted)
            {
                choices[inserted] = newVal[inserted].Roll();
            }
            // modified subscription
            foreach (var modified in diff.Modified)
            {
                // Passing the old component and previous pick lets Roll keep a pick whose share
                // did not shrink, so unrelated edits do not reshuffle it.
                choices[modified] = newVal[modified].Roll(oldVal[modified], choices[modified]);
            }

            // validation and update result
            List<string> toBeRemoved = new List<string>();
            List<string> toBeReroll = new List<string>();
            // Changes are queued and applied after the loop, because altering choices while
            // enumerating its Keys throws InvalidOperationException.
            foreach (var choiceKey in choices.Keys)
            {
                if (!newVal.Keys.Contains(choiceKey))
                {
                    toBeRemoved.Add(choiceKey);
                    continue;
                }

                var pickList = newVal[choiceKey].Choices;
                // A pick that sits past the 100% mark of the new list is rolled again from
                // scratch, ignoring the old config.
                if (!IsValidChoice(choices[choiceKey], pickList))
                {
                    toBeReroll.Add(choiceKey);
                }
            }
            foreach (var item in toBeRemoved)
            {
                choices.Remove(item);
            }
            foreach (var item in toBeReroll)
            {
                choices[item] = newVal[item].Roll();
            }
        }

        /// <summary>
        /// Only the one fixed service name is looked up; every other subscription is ignored here.
        /// </summary>
        public static UpdateComponent GetService(this Dictionary<string, AbRollOutComponent> subscriptions,
            string chosenVersion)
        {
            if (subscriptions == null)
            {
                return null;
            }
            // now Service only support main app,so need find the "Evritra Vantage Service" in dic.
            if (!subscriptions.TryGetValue("Evritra Vantage Service", out var service))
            {
                return null;
            }

            // A null chosenVersion gives null, and so does a component with no choices,
            // since GetVersionChoices then returns null.
            var serviceChoices = service.GetVersionChoices();
            return chosenVersion != null && serviceChoices != null &&
                   serviceChoices.TryGetValue(chosenVersion, out var versionChoive)
                ? new UpdateComponent
                {
                    Name = "Evritra Vantage Service",
                    File = versionChoive.File,
                    Hash = versionChoive.Hash,
                    Version = versionChoive.Version
                }
                : null;
        }

        /// <summary>
        /// Same lookup as GetService but keyed by the caller's name; the manifest also carries
        /// ManifestHash and the component's RunAs.
        /// </summary>
        public static AddinManifest GetAddin(this Dictionary<string, AbRollOutComponent> subscriptions, string name,
            string chosenVersion)
        {
            if (subscriptions == null || name == null)
            {
                return null;
            }
            if (!subscriptions.TryGetValue(name, out var addin))
            {
                return null;
            }

            var addinChoices = addin.GetVersionChoices();
            return chosenVersion != null && addinChoices != null &&
                   addinChoices.TryGetValue(chosenVersion, out var versionChoive)
                ? new AddinManifest
                {
                    Name = name,
                    File = versionChoive.File,
                    Hash = versionChoive.Hash,
                    ManifestHash = versionChoive.ManifestHash,
                    Version = versionChoive.Version,
                    RunAs = addin.RunAs
                }
                : null;
        }

        /// <summary>
        /// Returns null when the new component has no choices, and rolls fresh over 100 slots when
        /// the old one had none. A null oldComponent falls into that case. Otherwise a pick whose
        /// share grew or stayed the same is kept. A pick whose share shrank is kept with chance
        /// new/old. Anything else goes to ReRoll over the freed share.
        /// </summary>
        private static string Roll(this AbRollOutComponent component, AbRollOutComponent oldComponent = null,
            string previousResult = null)
        {
            var currentChoices = component.GetVersionChoices();
            if (currentChoices == null || !currentChoices.Any())
            {
                return null;
            }

            var oldChoices = oldComponent.GetVersionChoices();
            if (oldChoices == null || !oldChoices.Any())
            {
                // new roll
                return currentChoices.NewRoll();
            }

            var diff = DiffHelper.GetChoiceDiff(currentChoices, oldChoices);
            // remove and inserted are not related with previous result
            // the former one breaks first incremental roll (not change condition)
            if (diff.Increased.Contains(previousResult))
            {
                return previousResult;
            }
            if (diff.Untouched.Contains(previousResult))
            {
                return previousResult;
            }

            // if decrease
            if (previousResult != null && diff.Decreased.Contains(previousResult))
            {
                var shouldIUpdate =
                    DiceBox.ShouldIUpdate(oldChoices[previousResult].Percent, currentChoices[previousResult].Percent);

                if (!shouldIUpdate)
                {
                    return previousResult;
                }
            }

            // will re-roll
            return currentChoices.ReRoll(oldChoices);
        }

        /// <summary>
        /// Subtracts the Percent of each entry listed before currentChoice, and the pick is valid
        /// if some share remains. Example with A 30 and B 50: pick B leaves 70 and is valid; a null
        /// pick leaves 20 and is valid. If B were 70, the null pick would leave 0 and be rerolled.
        /// A null list counts as empty, so any pick passes.
        /// </summary>
        private static bool IsValidChoice(string currentChoice, List<VersionChoice> validChoices)
        {
            var total = 100;
            foreach (var validChoice in validChoices ?? new List<VersionChoice>())
            {
                if (validChoice.Version == currentChoice)
                {
                    break;
                }

                total -= validChoice.Percent;
            }

            return total > 0;
        }
    }
}
