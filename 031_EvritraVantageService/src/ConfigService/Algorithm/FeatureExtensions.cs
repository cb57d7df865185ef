/*
 * Keeps each feature's on/off state stable across config updates, where Percent is the share of
 * installs that get the feature. UpdateRoll edits the caller's map from the general diff, then
 * rerolls any state that contradicts 0% or 100%. One Roll overload rolls fresh over 100 slots. The
 * other moves installs in or out only by the change in Percent.
 */
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.ConfigService.Algorithm.Diff;
using Evritra.VantageService.ConfigService.Algorithm.Roll;
using Evritra.VantageService.ConfigService.Entity;

namespace Evritra.VantageService.ConfigService.Algorithm
{
    public static class FeatureExtensions
    {
        private const string FeatureOn = "true";

        public static void UpdateRoll(this Dictionary<string, Feature> newVal, Dictionary<string, Feature> oldVal,
            Dictionary<string, bool> features)
        {
            var diff = DiffHelper.GetGeneralDiff(newVal, oldVal, features.Keys.ToArray());

            // removed features
            foreach (var removed in diff.Removed)
            {
                features.Remove(removed);
            }

            // new featrues
            foreach (var inserted in diff.Inserted)
            {
                features[inserted] = newVal[inserted].Roll();
            }

            // modified features
            foreach (var modified in diff.Modified)
            {
                // TryGetValue leaves currentFeatureSetting false for a missing key, so an unseen
                // feature counts as off.
                features.TryGetValue(modified, out var currentFeatureSetting);
                features[modified] = newVal[modified].Roll(oldVal[modified], currentFeatureSetting);
            }

            // valide current features, found the decreased to 0% -> off
            // and new percent size become bigger -> reroll
            List<string> toBeRoll = new List<string>();
            List<string> toBeRemove = new List<string>();
            foreach (var feature in features.Keys)
            {
                // removed 
                if (!newVal.Keys.Contains(feature))
                {
                    toBeRemove.Add(feature);
                    continue;
                }
                // An on state at 0% or below, or an off state at 100% or above, is rerolled, and
                // the fresh roll then gives off or on for certain.
                if ((features[feature] && newVal[feature].Percent <= 0) ||
                    !features[feature] && newVal[feature].Percent >= 100)
                {
                    toBeRoll.Add(feature);
                }
            }

            foreach (var item in toBeRemove)
            {
                features.Remove(item);
            }
            foreach (var item in toBeRoll)
            {
                features[item] = newVal[item].Roll();
            }
        }


        private static bool Roll(this Feature feature)
        {
            var d = new Dice(100);
            d.AddChoice(FeatureOn, feature.Percent);

            return string.Equals(DiceBox.Roll(d), FeatureOn);
        }

        /// <summary>
        /// An install that is on stays on when Percent grew, and otherwise stays on with chance
        /// new/old. An install that is off can only switch on by drawing from the 100-old slots.
        /// Example: going from 20% to 50% uses an 80-slot die with 30 on slots, so the total
        /// reaches 50%. The old.Percent &gt;= 100 check keeps that die above zero slots.
        /// </summary>
        private static bool Roll(this Feature feature, Feature old, bool chosen)
        {
            if (chosen)
            {
                if (feature.Percent > old.Percent)
                {
                    return true;
                }

                return !DiceBox.ShouldIUpdate(old.Percent, feature.Percent);
            }

            if (feature.Percent < old.Percent || old.Percent >= 100)
            {
                return false;
            }

            var d = new Dice(100 - old.Percent);
            d.AddChoice(FeatureOn, feature.Percent - old.Percent);

            return string.Equals(DiceBox.Roll(d), FeatureOn);
        }
    }
}
