/*
 * Compares two keyed configuration snapshots and sorts their keys into change buckets.
 * GetGeneralDiff reports removed, inserted and modified keys, judging modification by comparing
 * XML serializations of the values. It can also reconcile the result against a list of current
 * keys. GetChoiceDiff compares each value's Percent instead, sorting shared keys into increased,
 * decreased or untouched.
 */
using Evritra.VantageService.ConfigService.Entity;
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.VantageService.ConfigService.Algorithm.Diff
{
    public static class DiffHelper
    {
        public static GeneralDiff GetGeneralDiff<T>(this Dictionary<string, T> newConfig, Dictionary<string, T> oldConfig, string[] currentKeys = null)
        {
            //There is some weird things,while configs has nothing,XmlSerializer serialize will return null;
            if (newConfig == null)
            {
                return new GeneralDiff();
            }

            if (oldConfig == null)
            {
                // Without an old snapshot, every new key counts as inserted and nothing is removed
                // or modified.
                GeneralDiff generalDiffForNoCurrentConfigs = new GeneralDiff();
                generalDiffForNoCurrentConfigs.Inserted.AddRange(newConfig.Keys.ToList());
                return generalDiffForNoCurrentConfigs;
            }

            GeneralDiff diffResult = new GeneralDiff();

            foreach (var item in oldConfig)
            {
                if (!newConfig.ContainsKey(item.Key))
                {
                    diffResult.Removed.Add(item.Key);
                }
            }

            foreach (var item in newConfig)
            {
                if (!oldConfig.ContainsKey(item.Key))
                {
                    diffResult.Inserted.Add(item.Key);
                }
                else
                {
                    // Two values are equal only when their XML strings match exactly, so any
                    // serialized difference counts as a modification.
                    if (item.Value.ToXml() != oldConfig[item.Key].ToXml())
                    {
                        diffResult.Modified.Add(item.Key);
                    }
                }
            }

            // currentKeys takes precedence over the old snapshot. Current keys missing from the
            // new config become removals, and new keys that are not current become insertions.
            // Example: old {A,B}, new {B,C} with B changed, current {A}: A is removed, C is
            // inserted, and B is first marked modified, then moved to inserted unless its value is
            // exactly a Feature.
            if (currentKeys != null)
            {
                //----------------------------Clean Up------------------------------//
                foreach (var currentItemKey in currentKeys)
                {
                    if (!newConfig.ContainsKey(currentItemKey) && !diffResult.Removed.Contains(currentItemKey))
                    {
                        diffResult.Removed.Add(currentItemKey);
                    }
                }


                foreach (var item in newConfig)
                {
                    if (!currentKeys.Contains(item.Key) && !diffResult.Inserted.Contains(item.Key))
                    {
                        // The check uses the exact type, so a subclass of Feature is handled like
                        // a component.
                        if (item.Value.GetType() == typeof(ConfigService.Entity.Feature) && diffResult.Modified.Contains(item.Key))
                        {
                            // if it is feature and in modified,forget it since feature would be thrown as inserted when adding a new package if there is a new feature that this device not exist previously
                            // If it is not a feature, which means it is a component, we need it to be revised as a inserted item,since it is not a current item and also it is not a feature.
                            continue;
                        }

                        diffResult.Inserted.Add(item.Key);
                        diffResult.Modified.Remove(item.Key);
                    }
                }
                //--------------------------------------------------------------------//
            }


            return diffResult;
        }

        public static ChoiceDiff GetChoiceDiff<T>(this Dictionary<string, T> newChoices, Dictionary<string, T> oldChoices) where T : IRollAble
        {
            if (newChoices == null)
            {
                return new ChoiceDiff();
            }

            if (oldChoices == null)
            {
                ChoiceDiff choiceDiff = new ChoiceDiff();
                choiceDiff.Inserted.AddRange(newChoices.Keys.ToList());
                return choiceDiff;
            }


            ChoiceDiff choiceResult = new ChoiceDiff();

            foreach (var oldChoice in oldChoices.Where(item => !newChoices.ContainsKey(item.Key)))
            {
                choiceResult.Removed.Add(oldChoice.Key);
            }

            foreach (var item in newChoices)
            {
                if (!oldChoices.ContainsKey(item.Key))
                {
                    choiceResult.Inserted.Add(item.Key);
                    continue;
                }

                // Example: Percent 30 in the old choice and 50 in the new puts the key in
                // Increased. Only Percent is compared, so other changes leave a key Untouched.
                if (item.Value.Percent > oldChoices[item.Key].Percent)
                {
                    choiceResult.Increased.Add(item.Key);
                    continue;
                }

                if (item.Value.Percent < oldChoices[item.Key].Percent)
                {
                    choiceResult.Decreased.Add(item.Key);
                    continue;
                }

                choiceResult.Untouched.Add(item.Key);
            }

            return choiceResult;
        }

        /// <summary>
        /// Serializes through XmlStringSerializer for the equality check in GetGeneralDiff.
        /// </summary>
        private static string ToXml<T>(this T value)
        {
            return XmlStringSerializer.Serialize(value);
        }
    }
}
