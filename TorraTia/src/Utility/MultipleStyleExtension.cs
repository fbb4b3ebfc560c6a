/*
 * Appends another Style's setters, triggers and resources onto a WPF Style, after first merging
 * that style's BasedOn chain.
 */
using System.Windows;

namespace TorraTia.Utility
{
    public static class MultipleStyleExtension
    {  
        public static void Merge(this Style style1, Style style2)
        {
            if (style1 == null) return;
            if (style2 == null) return;

            // Only narrows the target type: a FrameworkElement style merged with a Button style
            // becomes Button, while the reverse stays unchanged.
            if (style1.TargetType.IsAssignableFrom(style2.TargetType))
            {
                style1.TargetType = style2.TargetType;
            }

            // Ancestors are merged first, so this style's setters come after theirs.
            if (style2.BasedOn != null)
            {
                Merge(style1, style2.BasedOn);
            }

            foreach (var s2 in style2.Setters) 
            {
                style1.Setters.Add(s2);
            }

            foreach (var trigger in style2.Triggers) 
            {
                style1.Triggers.Add(trigger); 
            }
            // A key already present in style1 is overwritten by style2's value.
            foreach (object key in style2.Resources.Keys)
            {
                style1.Resources[key] = style2.Resources[key];
            }
        }
    }
}
