using System;
using System.Windows;
using System.Windows.Controls;

namespace C1.Silverlight.RichTextBox
{
    internal static class FrameworkElementExtensions
    {
        /// <summary>
        /// Takes the element out of the panel, content control or border that holds it, so that it
        /// can be given another parent. An element without a parent is left as it is.
        /// </summary>
        public static void RemoveFromParent(this FrameworkElement element)
        {
            var panel = element.Parent as Panel;
            if (panel != null)
                panel.Children.Remove(element);

            var content = element.Parent as ContentControl;
            if (content != null)
                content.Content = null;

            var border = element.Parent as Border;
            if (border != null)
                border.Child = null;
        }
    }
}
