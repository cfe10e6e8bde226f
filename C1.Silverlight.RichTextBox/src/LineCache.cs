using System.Windows;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml.Linq;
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
	internal class LineCache
	{
		class CachedLine
		{
			public UIElement UIElement;
			public uint Generation;
		}

		Dictionary<Line, CachedLine> _drawCache = new Dictionary<Line,CachedLine>();
		List<UIElement> _oldElements = new List<UIElement>();
		uint _generation;
		AutoTextRange _invalidatedDraw;

		public void InvalidateDraw(C1TextRange range)
		{
			if (_invalidatedDraw ==  null)
				_invalidatedDraw = new AutoTextRange(range);
			else
				_invalidatedDraw = new AutoTextRange(new C1TextRange(
					_invalidatedDraw.Value.Start < range.Start ? _invalidatedDraw.Value.Start : range.Start,
					_invalidatedDraw.Value.End > range.End ? _invalidatedDraw.Value.End : range.End));
		}

		public void Cache(Line line, UIElement uiElement)
		{
			CachedLine cached;

			if (_drawCache.TryGetValue(line, out cached))
			{
				// We can currently only cache one UI element per line
				// so if there's an element already there, we need to
				// put it in a list that it's cleaned up later
				_oldElements.Add(cached.UIElement);
				cached.UIElement = uiElement;
				cached.Generation = _generation;
			}
			else
			{
				_drawCache[line] = new CachedLine()
				{
					UIElement = uiElement,
					Generation = _generation
				};
			}
		}

		public UIElement Lookup(Line line)
		{
			CachedLine cached;

			if (_drawCache.TryGetValue(line, out cached) &&
				(_invalidatedDraw == null || !new C1TextRange(line.Start, line.End).Intersects(_invalidatedDraw)))
			{
				cached.Generation = _generation;
				return cached.UIElement;
			}
			else
			{
				return null;
			}
		}

		public IEnumerable<UIElement> Clean()
		{
			foreach (var entry in _drawCache.Where(kv => kv.Value.Generation != _generation).ToList())
			{
				_drawCache.Remove(entry.Key);
				yield return entry.Value.UIElement;
			}

			foreach (var el in _oldElements)
				yield return el;

			_oldElements.Clear();
			_invalidatedDraw = null;
			_generation++;
		}
	}
}
