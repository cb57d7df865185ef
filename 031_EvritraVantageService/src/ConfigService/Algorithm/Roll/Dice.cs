/*
 * Models a weighted draw as TotalAmount slots, each holding a choice name or null. AddChoice fills
 * the first empty slots in order. DiceBox picks one slot uniformly, so a choice's chance is its
 * slot count over TotalAmount, and empty slots yield null.
 */
using System.Collections.Generic;
using System.Text;

namespace Evritra.VantageService.ConfigService.Algorithm.Roll
{
    public class Dice
    {
        private readonly Dictionary<string, int> _versionMap = new Dictionary<string, int>();

        public Dice(int totalAmount)
        {
            TotalAmount = totalAmount;
            ChoiceArray = new string[totalAmount];
        }

        public string[] ChoiceArray { get; }
        public int TotalAmount { get; }

        /// <summary>
        /// Fills only as many slots as are free and records the count actually placed. Example:
        /// Dice(10) with A 4 then B 8 gives A 4 and B 6.
        /// </summary>
        public void AddChoice(string choice, int amount)
        {
            var choicesToBeAdd = amount;
            var index = 0;
            while (choicesToBeAdd > 0 && index < TotalAmount)
            {
                if (ChoiceArray[index] == null)
                {
                    ChoiceArray[index] = choice;
                    choicesToBeAdd -= 1;
                }

                index += 1;
            }
            if (!_versionMap.ContainsKey(choice))
            {
                _versionMap[choice] = 0;
            }
            _versionMap[choice] += amount - choicesToBeAdd;
        }

        public override string ToString()
        {
            var func = new StringBuilder();
            foreach (var item in _versionMap)
            {
                // The % sign labels slot counts, which equal percentages only when TotalAmount is
                // 100.
                func.Append($"{item.Key}:{item.Value}%;");
            }

            return func.ToString();
        }
    }
}
