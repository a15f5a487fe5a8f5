/*
 * Attached properties that limit a TextBox to a given set of characters. Setting
 * RestrictValidChars hooks a TextChanged handler that checks each inserted run of text against the
 * allowed characters. On any other character, the handler puts back the last accepted text, which
 * is kept in UnrestrictedText. Setting UnrestrictedText also writes that value into the box's
 * Text.
 */
namespace BrowserControlLib.WPF
{
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Shows how could we do advanced validation on the framework  TextBox.
    /// </summary>
    public class TextBoxRestriction : DependencyObject
    {
        public static string GetRestrictValidChars(DependencyObject obj)
        {
            return (string)obj.GetValue(RestrictValidCharsProperty);
        }

        public static void SetRestrictValidChars(DependencyObject obj, string value)
        {
            obj.SetValue(RestrictValidCharsProperty, value);
        }

        public static readonly DependencyProperty RestrictValidCharsProperty =
            DependencyProperty.RegisterAttached(
                "RestrictValidChars",
                typeof(string),
                typeof(TextBoxRestriction),
                new PropertyMetadata(
                    string.Empty, OnRestrictValidCharsChanged));

        public static string GetUnrestrictedText(DependencyObject obj)
        {
            return (string)obj.GetValue(UnrestrictedTextProperty);
        }

        public static void SetUnrestrictedText(DependencyObject obj, string value)
        {
            obj.SetValue(UnrestrictedTextProperty, value);
        }

        public static readonly DependencyProperty UnrestrictedTextProperty =
            DependencyProperty.RegisterAttached(
                "UnrestrictedText",
                typeof(string),
                typeof(TextBoxRestriction),
                new PropertyMetadata(
                    string.Empty, OnUnrestrictedTextChanged));


        private static void OnUnrestrictedTextChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var txtbox = (TextBox)d;
            // The callback casts its target to TextBox, so this property may be set only on text
            // boxes.
            txtbox.Text = (string)e.NewValue;
        }

        private static void OnRestrictValidCharsChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var txtbox = (TextBox)d;
            txtbox.TextChanged += (sender, changeEvent) =>
            {
                var tbx = (TextBox)sender;
                var unrestrictedText = GetUnrestrictedText(tbx);
                var allowedChars = GetRestrictValidChars(tbx);

                // Do only apply restriction if a new unrestricted text has been set
                if (((tbx.Text == unrestrictedText) || (allowedChars == null)))
                {
                    return;
                }

                foreach (var change in changeEvent.Changes)
                {
                    // The length check keeps Substring's start inside the current text.
                    if (change.AddedLength > 0 && tbx.Text.Length > change.Offset)
                    {
                        var addedSubstring = tbx.Text.Substring(change.Offset, change.AddedLength);
                        if (addedSubstring.Any(ch => !allowedChars.Contains(ch)))
                        {
                            // For example, with allowed chars "0123456789" and text "12", typing
                            // "a" at offset 2 adds "a", which is not allowed, so Text goes back to
                            // "12" and the caret returns to offset 2.
                            tbx.Text = unrestrictedText;
                            tbx.CaretIndex = change.Offset;
                        }
                    }
                }

                // Records the current text, new or reverted, as accepted, so the next change is
                // compared against it.
                SetUnrestrictedText(tbx, tbx.Text);
            };
        }
    }
}
