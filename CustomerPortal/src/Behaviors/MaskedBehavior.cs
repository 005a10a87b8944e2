/*
 * Formats an Entry's text against a mask as the user types. In the mask, '9' and 'Z' are input
 * slots, and every other character is a literal that gets inserted on its own. Setting Mask
 * rebuilds a map of literal positions. Attaching hooks TextChanged, whose handler trims overflow,
 * picks a keyboard for the next slot and inserts missing literals.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace CustomerPortal.Behaviors
{
    public class MaskedBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Maps each mask index to its literal character. It is null while the mask is empty, and
        /// then the text handler does nothing.
        /// </summary>
        private IDictionary<int, char> _positions;
        private string _mask = "";

        public string Mask
        {
            get => _mask;

            set
            {
                _mask = value;

                // Runs after _mask is assigned, because SetPositions reads the new value through
                // Mask.
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        //Get indexes (positions) for "special"-chars in masked string
        private void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();

            for (int i = 0; i < Mask.Length; i++)
                if (Mask[i] != '9' && Mask[i] != 'Z') // Number or _A_lphabetic
                    positions.Add(i, Mask[i]);

            _positions = positions;
        }

        private void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
                return;

            // Text longer than the mask loses its last character. The assignment raises
            // TextChanged again, and that pass then sees text that fits.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
            }
            else
            {
                if (_mask.Length > entry.Text.Length)
                {
                    var maskChar = _mask[entry.Text.Length];

                    // The keyboard matches the slot the next typed character will fill. A space
                    // slot also gets the capitalizing keyboard.
                    if (maskChar == 'Z' || maskChar == ' ')
                        entry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);
                    else if (maskChar == '9')
                        entry.Keyboard = Keyboard.Numeric;
                }

                // Example: with mask "9999 ZZ" and text "1234A", the space literal at index 4 lies
                // within the text and differs from 'A', so text becomes "1234 A". Literals past
                // the end of the text are skipped.
                foreach (KeyValuePair<int, char> position in _positions)
                {
                    if (text.Length < position.Key + 1)
                        continue;

                    string maskValueAtPos = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != maskValueAtPos)
                    {
                        text = text.Insert(position.Key, maskValueAtPos);
                    }
                }

                // Let entry handle invalid key  entered. Here we just change case.
                if (entry.Text != text)
                    entry.Text = text.ToUpper();
            }
        }
    }
}
