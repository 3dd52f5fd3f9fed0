using System;
using System.Collections.Generic;
using System.Linq;
using EmberPlusView.Model;

namespace EmberPlusView
{
    /// <summary>
    /// The state of the tree search: the elements that contain the text of the find box, in
    /// pre-order, and the position of the last one found. A change of the text marks the state as
    /// modified, so the caller searches anew.
    /// </summary>
    internal sealed class SearchState
    {
        private readonly Func<string> _text;
        private ElementBase[] _found = new ElementBase[0];
        private int _index = -1;

        public SearchState(MainWindow window)
            : this(() => window.findTextBox.Text)
        {
            window.findTextBox.TextChanged += (sender, e) => IsModified = true;
        }

        internal SearchState(Func<string> text)
        {
            _text = text;
            IsModified = true;
        }

        public bool IsModified { get; private set; }

        public void SearchFor(IEnumerable<ElementBase> roots)
        {
            var text = (_text() ?? string.Empty).ToLower();

            _found = text.Length == 0
                ? new ElementBase[0]
                : roots.SelectMany(root => TreeIterator.FindByIdentifierOrDescription(text, root)).ToArray();
            _index = -1;
            IsModified = false;
        }

        public void GetNext(Action<ElementBase> found)
        {
            if (_found.Length > 0)
            {
                _index = (_index + 1) % _found.Length;
                found(_found[_index]);
            }
        }

        public void GetPrevious(Action<ElementBase> found)
        {
            if (_found.Length > 0)
            {
                _index = _index <= 0 ? _found.Length - 1 : _index - 1;
                found(_found[_index]);
            }
        }
    }
}
