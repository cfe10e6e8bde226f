/*
 * Describes a piece of a line fragment's run of text: the part of that run covered by Range, with
 * its own Style that can override the run's formatting. Each formatting property is looked up on
 * first read through GetValue, which prefers Style and falls back to the fragment's element. The
 * result is then cached for the life of the chunk, so later changes to Style or to the element are
 * not seen. The coded font properties skip Style and read the element's coded values directly.
 */
using System;
using C1.Silverlight.RichTextBox.Documents;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace C1.Silverlight.RichTextBox
{
    internal class FragmentChunk
    {
        public LineFragment Fragment;
        public double Width;
        public double Left;
        public C1.Silverlight.RichTextBox.Documents.C1TextRange Range;
        public C1.Silverlight.RichTextBox.Documents.C1TextElementStyle Style;

        /// <summary>
        /// Cuts the run's text from the start offset of Range to its end offset, so
        /// Fragment.Element must be a C1Run and both offsets must lie inside its text; for example,
        /// offsets 3 and 7 give the four characters at indexes 3 to 6.
        /// </summary>
        public string Text { get { return (Fragment.Element as C1Run).Text.Substring(Range.Start.Offset, Range.End.Offset - Range.Start.Offset); } }
        public T GetValue<T>(StyleProperty prop)
        {
            object v; 
            // Style is consulted only for properties whose FlowOnChange is false. Otherwise, or
            // when Style has no entry, the element's own value is used, so a chunk cannot override
            // a flowing property.
            if (prop.FlowOnChange || !Style.TryGetValue(prop, out v)) 
            {
                v = this.Fragment.Element.GetValue<T>(prop);
            }
            return (T)v;
        }

        FontFamily _fontFamily;
        /// <summary>
        /// Reference-typed values use a separate flag because null is a valid cached result and
        /// cannot mark a value as not yet read.
        /// </summary>
        bool _hasFontFamily;
        public FontFamily FontFamily 
        { 
            get 
            {
                if (!_hasFontFamily)
                {
                    _hasFontFamily = true;
                    _fontFamily = GetValue<FontFamily>(C1TextElement.FontFamilyProperty);
                }
                return _fontFamily; 
            } 
        }

        /// <summary>
        /// Value-typed values use a nullable field instead, where no value means not yet read.
        /// </summary>
        double? _fontSize;
        public double FontSize
        {
            get
            {
                if (!_fontSize.HasValue) 
                {
                    _fontSize = GetValue<double>(C1TextElement.FontSizeProperty);
                }
                return _fontSize.Value;
            }
        }

        FontStyle? _fontStyle;
        public FontStyle FontStyle
        {
            get
            {
                if (!_fontStyle.HasValue)
                {
                    _fontStyle = GetValue<FontStyle>(C1TextElement.FontStyleProperty);
                }
                return _fontStyle.Value;
            }
        }

        FontWeight? _fontWeight;
       public FontWeight FontWeight
        {
            get
            {
                if (!_fontWeight.HasValue)
                {
                    _fontWeight = GetValue<FontWeight>(C1TextElement.FontWeightProperty);
                }
                return _fontWeight.Value;
            }
        }

        bool _hasFontFamilyCode;
        uint _fontFamilyCode;
        public uint FontFamilyCode
        {
            get
            {
                if (!_hasFontFamilyCode)
                {
                    _hasFontFamilyCode = true;
                    // Reads the element's coded form rather than the chunk's Style, so this code
                    // can disagree with FontFamily when Style sets a different font.
                    _fontFamilyCode = Fragment.Element.GetCodedValue<uint>(C1TextElement.FontFamilyProperty);
                }
                return _fontFamilyCode;
            }
        }

        uint? _fontStyleCode;
        public uint FontStyleCode
        {
            get
            {
                if (!_fontStyleCode.HasValue)
                {
                    _fontStyleCode = Fragment.Element.GetCodedValue<uint>(C1TextElement.FontStyleProperty);
                }
                return _fontStyleCode.Value;
            }
        }

        uint? _fontWeightCode;
        public uint FontWeightCode
        {
            get
            {
                if (!_fontWeightCode.HasValue)
                {
                    _fontWeightCode = Fragment.Element.GetCodedValue<uint>(C1TextElement.FontWeightProperty);
                }
                return _fontWeightCode.Value;
            }
        }

        bool _hasForeground;
        Brush _foreground;
        public Brush Foreground
        {
            get
            {
                if (!_hasForeground)
                {
                    _hasForeground = true;
                    // A null brush is kept as the result, so the lookup is not repeated on later
                    // reads.
                    _foreground = GetValue<Brush>(C1TextElement.ForegroundProperty); 
                }
                return _foreground;
            }
        }

        bool _hasBackground;
        Brush _background;
        public Brush Background
        {
            get
            {
                if (!_hasBackground)
                {
                    _hasBackground = true;
                    _background = GetValue<Brush>(C1TextElement.BackgroundProperty);
                }
                return _background;
            }
        }

        bool _hasTextDecorations;
        C1TextDecorationCollection _textDecorations;
        public C1TextDecorationCollection TextDecorations
        {
            get
            {
                if (!_hasTextDecorations)
                {
                    _hasTextDecorations = true;
                    _textDecorations = GetValue<C1TextDecorationCollection>(C1TextElement.TextDecorationsProperty);
                }
                return _textDecorations;
            }
        }

        C1VerticalAlignment? _inlineAlignment;
        public C1VerticalAlignment InlineAlignment
        {
            get
            {
                if (!_inlineAlignment.HasValue)
                {
                    _inlineAlignment = GetValue<C1VerticalAlignment>(C1TextElement.VerticalAlignmentProperty);
                }
                return _inlineAlignment.Value;
            }
        }

        bool _hasEffect;
        Effect _effect;
        public Effect TextEffect
        {
            get
            {
                if (!_hasEffect)
                {
                    _hasEffect = true;
                    // As with the other cached values, a null effect is stored and is not looked
                    // up again.
                    _effect = GetValue<Effect>(C1TextElement.TextEffectProperty);
                }
                return _effect;
            }
        }
    }
}
