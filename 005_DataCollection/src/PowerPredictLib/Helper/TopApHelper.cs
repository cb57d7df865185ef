using System;

namespace PowerPredictLib.Helper
{
    /// <summary>
    /// Holds the callback raised each time the foreground app changes.
    /// </summary>
    public class TopApHelper
    {
        public static TopApHelper Instance { get; } = new TopApHelper();

        private Action _onApChangedNumChanged;

        public void RegistApChangedNumChanged(Action onChanged)
        {
            _onApChangedNumChanged = onChanged;
        }

        public void RaiseApChangedNumChanged()
        {
            _onApChangedNumChanged?.Invoke();
        }
    }
}
