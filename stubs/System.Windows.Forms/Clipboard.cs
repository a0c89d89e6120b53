// Stand-in for the Windows Forms clipboard (System.Windows.Forms.Clipboard). There is no desktop clipboard here:
// the text is kept in the process, where GetText reads it back.
namespace System.Windows.Forms
{
    public static class Clipboard
    {
        private static string _text = string.Empty;

        public static void SetText(string text)
        {
            if (string.IsNullOrEmpty(text)) throw new ArgumentNullException(nameof(text));
            _text = text;
        }

        public static string GetText() => _text;
    }
}
