/*
 * A WPF element placed inside an adorner that sizes itself to the element the adorner decorates.
 * During measure it also registers itself as the Placeholder of an enclosing ControlAdorner.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

namespace BrowserControlLib.WPF
{
  public class AdornedPlaceholder : FrameworkElement
  {
    /// <summary>
    /// Climbs the visual tree from this element and returns the first Adorner ancestor, or null if
    /// there is none.
    /// </summary>
    public Adorner Adorner {
      get {
        Visual parent = this;
        while (parent != null && !(parent is Adorner)) {
          parent = (Visual)VisualTreeHelper.GetParent(parent);
        }
        return (Adorner)parent;
      }
    }

    public FrameworkElement AdornedElement {
      get {
        if (Adorner != null) {
          return Adorner.AdornedElement as FrameworkElement;
        } else {
          return null;
        }
      }
    }

    /// <summary>
    /// Returns the adorned element's actual size and ignores availableSize.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
      ControlAdorner adorner = Adorner as ControlAdorner;
      if (adorner != null) {
        adorner.Placeholder = this;
      }
      FrameworkElement adorned = AdornedElement;
      return new Size(adorned.ActualWidth, adorned.ActualHeight);
    }
  }
}
