/*
 * Holds a font family together with baseline and x-height metrics as plain public fields.
 */
using SR = System.Reflection;
using System.Windows.Resources;
using System.Windows;
using System.Windows.Media;

namespace C1.Silverlight.RichTextBox
{
    using C1.Silverlight.RichTextBox;
    internal class FontFamilyInfo
    {
        public FontFamily FontFamily;
        public float Baseline;
        public float XHeight;
    }
}
