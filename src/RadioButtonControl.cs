/*
 * Keeps the state of a list of checkbox-style options for console rendering. A marked cursor index
 * is moved by the arrow keys, a selected flag per option is set by Space, and Spectre markup lines
 * are built from both. Direction keys act only along the configured orientation, and the cursor
 * either wraps around or stops at the ends. In single mode Space makes the marked option the only
 * selected one; in multi mode it toggles that option.
 */
namespace EthernetLoggerCLI
{
    public class RadioButtonControl
    {
        private List<string> _radioButtonsText;
        private bool _multi;
        private bool _horizontal;
        private int _maxCharacters;
        private List<bool> _selected = new();
        private int _idxMarked;
        private bool _circle;

        public int IndexMarked { get { return _idxMarked; } }
        public bool Enabled { get; set; }

        public RadioButtonControl(List<string> radioButtonsText, bool multi, bool horizontal, bool circle = true, List<bool>? preselection = null)
        {
            // The texts are copied, so later changes to the caller's list do not affect the
            // control.
            _radioButtonsText = radioButtonsText.ToList();
            _multi = multi;
            _horizontal = horizontal;
            _circle = circle;
            foreach (var radioButtonText in _radioButtonsText)
            {
                _selected.Add(false);
                // _maxCharacters ends as the length of the longest text and is used to pad every
                // line to a common width.
                if (radioButtonText.Length > _maxCharacters)
                {
                    _maxCharacters = radioButtonText.Length;
                }
            }
            // A preselection is used only when it has one flag per option; otherwise every option
            // starts unselected.
            if (preselection != null && preselection.Count == _radioButtonsText.Count)
            {
                _selected = preselection.ToList();
            }
        }
        public void ArrowLeft()
        {
            // Left and right move the cursor only in a horizontal layout; up and down only in a
            // vertical one.
            if (_horizontal)
            {
                decreaseMarked();
            }
        }
        public void ArrowRight()
        {
            if (_horizontal)
            {
                increaseMarked();
            }
        }
        public void ArrowUp()
        {
            if (!_horizontal)
            {
                decreaseMarked();
            }
        }
        public void ArrowDown()
        {
            if (!_horizontal)
            {
                increaseMarked();
            }
        }
        public void Space()
        {
            if (_multi)
            {
                _selected[_idxMarked] = !_selected[_idxMarked];
            }
            else
            {
                // In single mode all flags are cleared first, which keeps at most one option
                // selected.
                for (int i = 0; i < _selected.Count; i++)
                {
                    _selected[i] = false;
                }
                _selected[_idxMarked] = true;
            }

        }
        /// <summary>
        /// Moves the cursor back to the first option and leaves selections unchanged.
        /// </summary>
        public void ResetMarked()
        {
            _idxMarked = 0;
        }
        public List<string> GetMarkup()
        {
            List<string> ret = new();
            for (int i = 0; i < _radioButtonsText.Count; i++)
            {
                bool mark = false;
                // A disabled control shows no cursor highlight, but selection marks still appear.
                if (Enabled)
                {
                    mark = _idxMarked == i;
                }
                ret.Add(genMarkupSeletionItem(_radioButtonsText[i], _selected[i], mark, 0, _maxCharacters));
            }
            return ret;
        }
        public List<string> SelectedItems()
        {
            List<string> items = new ();
            for (int i = 0; i < _radioButtonsText.Count; i++)
            {
                if (_selected[i])
                {
                    items.Add(_radioButtonsText[i]);
                }
            }
            return items;
        }
        //============================
        // helper functions
        //============================
        private string genMarkupSeletionItem(string text, bool selected, bool marked, int level, int maxCharacters)
        {
            string markup = string.Empty;
            if (marked)
            {
                markup = GeneSysColors.HexBlack + " on " + GeneSysColors.HexLightBlue;
            }
            else
            {
                markup = GeneSysColors.HexLightBlue + " on black";
            }
            string selectionMarkup = string.Empty;
            if (selected)
            {
                // Doubled brackets are the Spectre.Console escape, so the rendered text is [X] or
                // [ ].
                selectionMarkup = "[[X]]";
            }
            else
            {
                selectionMarkup = "[[ ]]";
            }
            string levelMarkup = string.Empty;
            if (level > 0)
            {
                // Indents three spaces per level; GetMarkup always passes level 0.
                levelMarkup = new string(' ', level * 3);
            }
            // Example: with the texts "On" and "Off" the maximum is 3, so "On" gets one trailing
            // space and both lines render at the same width.
            int diff = maxCharacters - text.Length;
            diff = diff < 0 ? 0 : diff;
            string space = string.Empty;
            if (diff > 0)
            {
                space = new string(' ', diff);
            }
            return $"[{markup}]{levelMarkup}{selectionMarkup} {text}{space}[/]";
        }
        private void decreaseMarked()
        {
            // Example with three options at index 0: with wrapping the cursor moves to 2; without
            // it, it stays at 0.
            _idxMarked--;
            if (_idxMarked < 0)
            {
                if (_circle)
                {
                    _idxMarked = _radioButtonsText.Count - 1;
                }
                else
                {
                    _idxMarked = 0;
                }
            }
        }
        private void increaseMarked()
        {
            _idxMarked++;
            // From the last index, wrapping returns the cursor to 0, and clamping keeps it on the
            // last index.
            if (_idxMarked >= _radioButtonsText.Count)
            {
                if (_circle)
                {
                    _idxMarked = 0;
                }
                else
                {
                    _idxMarked = _radioButtonsText.Count - 1;
                }
            }
        }
    }
}
