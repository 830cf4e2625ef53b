// Stand-in for the Windows Phone platform: the text wrapping and input scope values the
// Coding4Fun prompts take, and the key events of text input.
using System.Collections.Generic;

namespace System.Windows
{
    public enum TextWrapping
    {
        Wrap = 1
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0,
        Back = 1,
        Enter = 3
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; set; }
    }

    public enum InputScopeNameValue
    {
        Number = 29
    }

    public class InputScopeName
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    public class InputScope
    {
        private readonly List<InputScopeName> _names = new List<InputScopeName>();

        public IList<InputScopeName> Names
        {
            get { return _names; }
        }
    }
}
