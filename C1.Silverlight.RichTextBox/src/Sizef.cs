using System;
using System.Windows;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Browser;
#if WPF
using System.Printing;
using System.Windows.Threading;
using System.Windows.Media.Effects;

using Path = System.Windows.Shapes.Path;
#endif
#if WPF
namespace C1.WPF.RichTextBox
#else
namespace C1.Silverlight.RichTextBox
#endif
{
	internal struct Sizef
	{
		public static bool operator ==(Sizef size1, Sizef size2)
		{
			return size1.Width == size2.Width && size1.Height == size2.Height;
		}

		public static bool operator !=(Sizef size1, Sizef size2)
		{
			return !(size1 == size2);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			try
			{
				return (Sizef)obj == this;
			}
			catch (InvalidCastException)
			{}

			return false;
		}

		public override int GetHashCode()
		{
			return Width.GetHashCode() ^ Height.GetHashCode();
		}

		public float Width;
		public float Height;

		public Sizef(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public override string ToString()
		{
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", Width, Height);
        }
    }
}
