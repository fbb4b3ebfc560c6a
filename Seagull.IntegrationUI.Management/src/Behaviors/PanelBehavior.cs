/*
 * Attached properties for panels: one caps the width of a named child so the visible siblings
 * after it stay inside the panel, and one sends focus from the panel to a named descendant. A
 * non-empty ShrinkWidthByChild name hooks Loaded. On load the panel also gets SizeChanged, but
 * only if a visible sibling follows the named child at that moment, and it always gets mouse enter
 * and leave handlers. SizeChanged and MouseEnter recompute the child's MaxWidth from the panel
 * width, and MouseLeave clears it. DefaultFocusChild makes the panel focusable and forwards focus
 * the panel itself receives to the named descendant found by VisualTreeHelperEx.FindChild.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Seagull.IntegrationUI.Management.Utilities;

namespace Seagull.IntegrationUI.Management.Behaviors
{
  internal static class PanelBehavior
  {
    #region ShrinkWidthByChild
    /// <summary>
    /// Holds the Name of the child to cap. A null or empty value attaches nothing, and the handlers
    /// read the current value at each event rather than the value seen here.
    /// </summary>
    public static readonly DependencyProperty ShrinkWidthByChildProperty =
      DependencyProperty.RegisterAttached("ShrinkWidthByChild", typeof(string), typeof(PanelBehavior), new UIPropertyMetadata(null, OnShrinkWidthByChildChanged));

    public static string GetShrinkWidthByChild(Panel panel)
    {
      return (string)panel.GetValue(ShrinkWidthByChildProperty);
    }

    public static void SetShrinkWidthByChild(Panel panel, string value)
    {
      panel.SetValue(ShrinkWidthByChildProperty, value);
    }

    private static void OnShrinkWidthByChildChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      Panel panel = depObj as Panel;

      if (panel == null)
      {
        return;
      }

      string shrinkingChild = e.NewValue as string;

      if (string.IsNullOrEmpty(shrinkingChild))
      {
        return;
      }

      // Removing first means setting the property again still leaves a single Loaded handler on
      // the panel.
      panel.Loaded -= Panel_Loaded;
      panel.Loaded += Panel_Loaded;
    }

    private static void Panel_Loaded(object sender, RoutedEventArgs e)
    {
      if (sender is Panel)
      {
        Panel panel = sender as Panel;

        // Visibility is checked only once, at load: if no visible sibling follows the named child
        // then, SizeChanged is never hooked, and only MouseEnter recomputes the cap.
        if (HasAnyVisibleElementAfterShrinkingChild(panel, GetShrinkWidthByChild(panel)))
        {
          panel.SizeChanged -= Panel_SizeChanged;
          panel.SizeChanged += Panel_SizeChanged;
        }

        // These are wired whatever the check above returned.
        panel.MouseEnter += Panel_MouseEnter;
        panel.MouseLeave += Panel_MouseLeave;
      }
    }

    private static void Panel_MouseEnter(object sender, MouseEventArgs e)
    {
      if (sender is Panel)
      {
        Panel panel = sender as Panel;

        // Mouse events carry no size, so the panel's current ActualWidth is used.
        SetShrinkingChildMaxWidth(panel, panel.ActualWidth);
      }
    }

    private static void Panel_MouseLeave(object sender, MouseEventArgs e)
    {
      if (sender is Panel)
      {
        Panel panel = sender as Panel;

        string shrinkingChildName = GetShrinkWidthByChild(panel);

        foreach (var child in panel.Children)
        {
          FrameworkElement frameworkElement = child as FrameworkElement;

          if (frameworkElement != null && frameworkElement.Name == shrinkingChildName)
          {
            // Leaving removes the cap, so the first child with the matching name goes back to its
            // natural width until the next SizeChanged or MouseEnter.
            frameworkElement.ClearValue(FrameworkElement.MaxWidthProperty);
            break;
          }
        }
      }
    }

    private static void Panel_SizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
    {
      if (sender is Panel)
      {
        Panel panel = sender as Panel;

        SetShrinkingChildMaxWidth(panel, sizeChangedEventArgs.NewSize.Width);
      }
    }

    /// <summary>
    /// Sums ActualWidth plus left and right margins of every visible FrameworkElement other than
    /// the named one, wherever it sits, and sets the named child's MaxWidth to the panel width
    /// minus that sum minus its own margins. Example: panel 300, siblings 80 and 40 with margins
    /// 5+5 each gives 140, and child margins 2+2 give MaxWidth 300-140-4 = 156. Without a visible
    /// sibling after the child, MaxWidth is cleared, and without a child of that name nothing
    /// changes.
    /// </summary>
    private static void SetShrinkingChildMaxWidth(Panel panel, double panelWidth)
    {
      string shrinkingChildName = GetShrinkWidthByChild(panel);

      double nonShrinkingChildWidths = 0;

      FrameworkElement shrinkingChild = null;

      bool hasAnyVisibleElementAfterShrinkingChild = false;

      foreach (var child in panel.Children)
      {
        FrameworkElement frameworkElement = child as FrameworkElement;

        if (frameworkElement != null)
        {
          // If several children share the name, the last one in Children order is the one capped.
          if (frameworkElement.Name == shrinkingChildName)
          {
            shrinkingChild = frameworkElement;
          }
          else
          {
            if (frameworkElement.Visibility == Visibility.Visible)
            {
              // A sibling counts as "after" only once the named child has been passed in Children
              // order, but earlier siblings still add to the width sum.
              if (shrinkingChild != null)
              {
                hasAnyVisibleElementAfterShrinkingChild = true;
              }

              nonShrinkingChildWidths += frameworkElement.ActualWidth + frameworkElement.Margin.Left + frameworkElement.Margin.Right;
            }
          }
        }
      }

      if (shrinkingChild != null)
      {
        if (hasAnyVisibleElementAfterShrinkingChild)
        {
          // Max keeps the cap at least 1, so a width sum larger than the panel gives MaxWidth 1,
          // never zero or negative.
          shrinkingChild.MaxWidth = System.Math.Max(1, panelWidth - nonShrinkingChildWidths - shrinkingChild.Margin.Left - shrinkingChild.Margin.Right);
        }
        else
        {
          shrinkingChild.ClearValue(FrameworkElement.MaxWidthProperty);
        }
      }
    }

    /// <summary>
    /// Same ordering rule without measuring: returns true at the first Visible FrameworkElement
    /// that follows the named child in Children order.
    /// </summary>
    private static bool HasAnyVisibleElementAfterShrinkingChild(Panel panel, string shrinkingChildName)
    {
      FrameworkElement shrinkingChild = null;

      foreach (var child in panel.Children)
      {
        FrameworkElement frameworkElement = child as FrameworkElement;

        if (frameworkElement != null)
        {
          if (frameworkElement.Name == shrinkingChildName)
          {
            shrinkingChild = frameworkElement;
          }
          else
          {
            if (frameworkElement.Visibility == Visibility.Visible && shrinkingChild != null)
            {
              return true;
            }
          }
        }
      }

      return false;
    }
    #endregion

    #region DefaultFocusChild
    /// <summary>
    /// Holds the Name of a descendant that receives focus whenever the panel itself is focused.
    /// </summary>
    public static readonly DependencyProperty DefaultFocusChildProperty =
      DependencyProperty.RegisterAttached("DefaultFocusChild", typeof(string), typeof(PanelBehavior), new UIPropertyMetadata(null, OnDefaultFocusChildChanged));

    public static string GetDefaultFocusChild(Panel panel)
    {
      return (string)panel.GetValue(DefaultFocusChildProperty);
    }

    public static void SetDefaultFocusChild(Panel panel, string value)
    {
      panel.SetValue(DefaultFocusChildProperty, value);
    }

    private static void OnDefaultFocusChildChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
    {
      Panel panel = depObj as Panel;

      if (panel == null)
      {
        return;
      }

      string defaultFocusChild = e.NewValue as string;

      if (string.IsNullOrEmpty(defaultFocusChild))
      {
        return;
      }

      // A panel is not focusable by default, so without this GotFocus would never fire for the
      // panel itself.
      panel.Focusable = true;

      panel.GotFocus -= Panel_GotFocus;
      panel.GotFocus += Panel_GotFocus;
    }

    private static void Panel_GotFocus(object sender, RoutedEventArgs e)
    {
      // GotFocus bubbles up from descendants. The OriginalSource check forwards only focus that
      // landed on the panel itself, so focus moved to the child does not start another redirect.
      if (sender is Panel && sender == e.OriginalSource)
      {
        Panel panel = sender as Panel;

        // If no descendant with that name is found, focus stays on the panel.
        FrameworkElement defaultFocusChild = VisualTreeHelperEx.FindChild<FrameworkElement>(panel, GetDefaultFocusChild(panel));

        if (defaultFocusChild != null)
        {
          defaultFocusChild.Focus();
        }
      }
    }
    #endregion
  }
}
