/*
 * Draws a uniform slot from a Dice and logs it. ShouldIUpdate uses the same kind of draw to decide
 * whether a holder of a shrinking share loses it.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;

namespace Evritra.VantageService.ConfigService.Algorithm.Roll
{
    public static class DiceBox
    {
        private const string Na = "N/A";

        public static string Roll(Dice cfg)
        {
            var r = new Random();
            // Random.Next(n) returns 0 to n-1, so TotalAmount must be positive.
            var res = r.Next(cfg.TotalAmount);
            var result = cfg.ChoiceArray[res];
            Logger.Info($"Roll Result for {cfg} is {result}");
            return result;
        }

        public static bool ShouldIUpdate(int oldPercentage, int newPercentage)
        {
            if (newPercentage >= oldPercentage)
            {
                return false;
            }

            // Example: old 50 and new 20 makes 20 of the 50 slots N/A, so the value is kept with
            // chance 20/50.
            var tmp = new Dice(oldPercentage);
            tmp.AddChoice(Na, newPercentage);
            var r = new Random();
            var res = r.Next(tmp.TotalAmount);
            var result = tmp.ChoiceArray[res];

            // true means we need update,
            // hit N/A when old percentage is bigger than new percentage
            return !string.Equals(result, Na);
        }
    }
}
