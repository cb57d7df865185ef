using System;
using System.Collections.Generic;

namespace solvetra.WebActivity {
    /// <summary>
    /// Dialogs that ask the user.
    /// </summary>
    public class MessageBox {
        /// <summary>
        /// Lets the user pick one of the items in the radio dialog: each shows its nameProperty and gives its
        /// idProperty; returns the chosen id, or null when the dialog is closed.
        /// </summary>
        public string SelectFromList<T>(List<T> items, string nameProperty, string idProperty, string title, string description) {
            List<RadioItem> radioItems = new List<RadioItem>();
            foreach (T item in items) {
                radioItems.Add(new RadioItem {
                    name = Convert.ToString(typeof(T).GetProperty(nameProperty).GetValue(item)),
                    id = Convert.ToString(typeof(T).GetProperty(idProperty).GetValue(item))
                });
            }
            return new MessageBoxRadio().FormRadioBox(title, description, radioItems, "", "");
        }
    }
}
