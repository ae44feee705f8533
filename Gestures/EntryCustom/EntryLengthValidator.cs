/*
 * Keeps an Entry's text within MaxLength as it changes, and colours the text red or green against
 * MinLength when MinLength is above zero.
 */
using Xamarin.Forms;

namespace Gestures.EntryCustom
{
  public class EntryLengthValidator : Behavior<Entry>
  {
    public int MaxLength { get; set; }
    public int MinLength { get; set; }
    protected override void OnAttachedTo(Entry bindable)
    {
      base.OnAttachedTo(bindable);
      bindable.TextChanged += OnEntryTextChanged;
    }
    protected override void OnDetachingFrom(Entry bindable)
    {
      base.OnDetachingFrom(bindable);
      bindable.TextChanged -= OnEntryTextChanged;
    }
    void OnEntryTextChanged(object sender, TextChangedEventArgs e)
    {
      Entry entry = (Entry)sender;

      // Only the last character is removed, but setting Text raises TextChanged again, so
      // over-long text is cut one character per re-entry; MaxLength defaults to 0, which removes
      // all text.
      if (entry.Text.Length > MaxLength)
      {
        entry.Text = entry.Text.Remove(entry.Text.Length - 1); // remove last char
      }

      // With MinLength 3, "ab" turns red and "abc" turns green; at 0 the colour is left unchanged.
      if (MinLength > 0)
      {
        if (entry.Text.Length < MinLength)
        {
          entry.TextColor = Color.Red;
        }
        else
        {
          entry.TextColor = Color.Green;
        }

      }
    }
  }
}
