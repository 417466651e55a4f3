/*
 * Pairs an open flag with display text; the constructor sets both.
 */
namespace RalbeNia
{
    public class CheckBoxListItem
    {
        public bool IsOpen { get; set; }
        public string Text { get; set; }

        public CheckBoxListItem(bool ch, string text)
        {
            IsOpen = ch;
            Text = text;
        }

    }
}
