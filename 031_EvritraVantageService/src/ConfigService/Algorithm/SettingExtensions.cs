/*
 * Applies the same sticky pick logic as AbComponentExtensions to settings, where each Setting
 * offers string values with percent shares. GetSettingChoices keys the values by Value. UpdateRoll
 * updates the caller's picks from the general diff and then re-checks them. Roll keeps a previous
 * pick, drops it by chance or rerolls it, using DiceBox, NewRoll and ReRoll.
 */
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.ConfigService.Algorithm.Diff;
using Evritra.VantageService.ConfigService.Algorithm.Roll;
using Evritra.VantageService.ConfigService.Entity;

namespace Evritra.VantageService.ConfigService.Algorithm
{
    public static class SettingExtensions
    {
        /// <summary>
        /// Duplicate Values collapse to the last entry, and a null Value makes the indexer throw. A
        /// null setting or null Choices gives null.
        /// </summary>
        public static Dictionary<string, SettingValue> GetSettingChoices(this Setting setting)
        {
            if (setting?.Choices == null)
            {
                return null;
            }

            var s = new Dictionary<string, SettingValue>();
            foreach (var choice in setting.Choices)
            {
                s[choice.Value] = choice;
            }

            return s;
        }

        public static void UpdateRoll(this Dictionary<string, Setting> newVal,
            Dictionary<string, Setting> oldVal, Dictionary<string, string> choices)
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
                // Roll receives the old setting and the current pick, so a pick whose share did
                // not shrink is kept.
                choices[modified] = newVal[modified].Roll(oldVal[modified], choices[modified]);
            }

            // validation and update result
            List<string> toBeRemoved = new List<string>();
            List<string> toBeReroll = new List<string>();
            // Changes are queued and applied after the loop, since altering choices while
            // enumerating its Keys throws.
            foreach (var choiceKey in choices.Keys)
            {
                if (!newVal.Keys.Contains(choiceKey))
                {
                    toBeRemoved.Add(choiceKey);
                    continue;
                }

                var pickList = newVal[choiceKey].Choices;
                // Unlike the component version, a setting with null Choices skips validation and
                // keeps its pick.
                if (pickList != null && !IsValidChoice(choices[choiceKey], pickList))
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
        /// A pick is valid while the shares listed before it sum to under 100. Example with x 60
        /// and y 40: pick y leaves 40 and is valid, while a pick not in the list leaves 0 and is
        /// rerolled.
        /// </summary>
        private static bool IsValidChoice(string currentChoice, List<SettingValue> validChoices)
        {
            var total = 100;
            foreach (var validChoice in validChoices)
            {
                if (validChoice.Value == currentChoice)
                {
                    break;
                }

                total -= validChoice.Percent;
            }

            return total > 0;
        }

        /// <summary>
        /// With no old choices this rolls fresh over 100 slots. A previous pick whose share grew or
        /// stayed the same is kept. One whose share shrank survives with chance new/old. Anything
        /// else is rerolled over the freed share.
        /// </summary>
        private static string Roll(this Setting setting, Setting oldSetting = null,
            string previousResult = null)
        {
            var currentChoices = setting.GetSettingChoices();
            if (currentChoices == null || !currentChoices.Any())
            {
                return null;
            }

            var oldChoices = oldSetting.GetSettingChoices();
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

            // if decrease, roll and decide if we shoule udpate new value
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
    }
}
