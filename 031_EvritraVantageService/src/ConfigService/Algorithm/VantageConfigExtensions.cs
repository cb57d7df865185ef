/*
 * Flattens a loaded VantageConfig into maps holding only the items whose filters pass, and holds
 * the two dice builders shared by the roll code. The Get methods return null when a section is
 * missing and an empty map when it is present but empty. NewRoll spreads 100 slots over all
 * choices. ReRoll builds a smaller die covering only the share an update freed.
 */
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.ConfigService.Algorithm.Diff;
using Evritra.VantageService.ConfigService.Algorithm.Roll;
using Evritra.VantageService.ConfigService.Entity;

namespace Evritra.VantageService.ConfigService.Algorithm
{
    public static class VantageConfigExtensions
    {
        /// <summary>
        ///     get all Subscriptions Info, include Services and Addins
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static Dictionary<string, AbRollOutComponent> GetSubscription(this VantageConfig config)
        {
            if (config?.Subscription == null)
            {
                return null;
            }

            var s = new Dictionary<string, AbRollOutComponent>();

            if (config.Subscription.Services != null)
            {
                foreach (var subscription in config.Subscription.Services
                    .Where(item => item.Applicable()))
                {
                    s[subscription.Name] = subscription;
                }
            }

            if (config.Subscription.Addins != null)
            {
                foreach (var subscription in config.Subscription.Addins
                    .Where(item => item.Applicable()))
                {
                    // Entries are keyed by Name, so an add-in with a service's Name replaces that
                    // service, and a null Name throws.
                    s[subscription.Name] = subscription;
                }
            }

            return s;
        }

        /// <summary>
        ///     the FontEnd setting info , include main and subWindow
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static Dictionary<string, AbRollOutComponent> GetFrontEnd(this VantageConfig config)
        {
            if (config?.FrontEnd == null)
            {
                return null;
            }

            var s = new Dictionary<string, AbRollOutComponent>();

            if (config.FrontEnd.Entries != null)
            {
                foreach (var subscription in config.FrontEnd.Entries
                    .Where(item => item.Applicable()))
                {
                    s[subscription.Name] = subscription;
                }
            }

            if (config.FrontEnd.SubApps != null)
            {
                foreach (var subscription in config.FrontEnd.SubApps
                    .Where(item => item.Applicable()))
                {
                    // A sub-app with a main app's Name replaces that main app in the map.
                    s[subscription.Name] = subscription;
                }
            }

            return s;
        }

        public static Dictionary<string, Feature> GetFeatures(this VantageConfig config)
        {
            if (config?.Features == null)
            {
                return null;
            }

            var s = new Dictionary<string, Feature>();
            foreach (var feature in config.Features.Where(feature => feature.Applicable()))
            {
                s[feature.Name] = feature;
            }

            return s;
        }

        public static Dictionary<string, Setting> GetSettings(this VantageConfig config)
        {
            if (config?.Settings == null)
            {
                return null;
            }

            var s = new Dictionary<string, Setting>();
            foreach (var setting in config.Settings.Where(item => item.Applicable()))
            {
                s[setting.Key] = setting;
            }

            return s;
        }

        /// <summary>
        /// Rerolls only over the share that moved. The die size is the old unallocated share plus
        /// what removed and decreased choices gave up. Inserted choices get slots at their full
        /// Percent, and increased ones get slots for their gain. Example: old A 50 and B 30, new A
        /// 40, B 40 and C 10. The die has 20+10=30 slots: B 10, C 10 and 10 empty. So B, C and null
        /// each come up with chance 1/3.
        /// </summary>
        internal static string ReRoll<T>(this Dictionary<string, T> newChoices, Dictionary<string, T> oldChoices)
            where T : IRollAble
        {
            var diff = DiffHelper.GetChoiceDiff(newChoices, oldChoices);
            var probility = new Dictionary<string, int>();

            foreach (var inserted in diff.Inserted)
            {
                probility[inserted] = newChoices[inserted].Percent;
            }

            foreach (var increased in diff.Increased)
            {
                probility[increased] = newChoices[increased].Percent - oldChoices[increased].Percent;
            }

            // Aggregate starts at 100 and subtracts each old Percent, which leaves the old
            // unallocated share.
            var d = new Dice(oldChoices.Values.Aggregate(100, (current, val) => current - val.Percent) +
                             diff.Removed.Sum(removed => oldChoices[removed].Percent) +
                             diff.Decreased.Sum(decreased => oldChoices[decreased].Percent - newChoices[decreased].Percent));

            foreach (var item in probility)
            {
                d.AddChoice(item.Key, item.Value);
            }

            return DiceBox.Roll(d);
        }

        /// <summary>
        /// Fills a 100-slot die in dictionary order. Shares summing under 100 leave empty slots
        /// that roll null, and any share past 100 is dropped.
        /// </summary>
        internal static string NewRoll<T>(this Dictionary<string, T> component) where T : IRollAble
        {
            var d = new Dice(100);

            foreach (var choice in component)
            {
                d.AddChoice(choice.Key, choice.Value.Percent);
            }

            return DiceBox.Roll(d);
        }
    }
}
