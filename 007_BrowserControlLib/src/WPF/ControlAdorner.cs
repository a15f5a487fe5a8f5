/*
 * An adorner that lays a control over the element it adorns; an AdornedPlaceholder inside the control
 * registers itself as its Placeholder and takes the adorned element's size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace BrowserControlLib.WPF
{
  public class ControlAdorner : Adorner
  {
    private readonly Control m_child;

    public ControlAdorner(UIElement adornedElement, Control child)
      : base(adornedElement)
    {
      m_child = child;
      AddVisualChild(m_child);
    }

    public AdornedPlaceholder Placeholder { get; set; }

    protected override int VisualChildrenCount
    {
      get { return 1; }
    }

    protected override Visual GetVisualChild(int index)
    {
      return m_child;
    }

    protected override Size MeasureOverride(Size constraint)
    {
      m_child.Measure(constraint);
      return m_child.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      m_child.Arrange(new Rect(finalSize));
      return finalSize;
    }
  }
}
