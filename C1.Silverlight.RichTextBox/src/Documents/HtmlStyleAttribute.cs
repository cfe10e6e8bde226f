namespace C1.Silverlight.RichTextBox.Documents {

    /// <summary>
    /// CSS properties the HTML conversion handles; each member corresponds to the CSS property
    /// named in its summary.
    /// </summary>
    internal enum HtmlStyleAttribute {

        /// <summary>
        /// The background-color property sets the background color of an element.
        /// </summary>
        BackgroundColor,
        /// <summary>
        /// The color property sets the color of text.
        /// </summary>
        Color,
        /// <summary>
        /// The cursor property specifies the type of cursor to be displayed.
        /// </summary>
        Cursor,
        /// <summary>
        /// The font-family property specifies a prioritized list of font family names for an element.
        /// </summary>
        FontFamily,
        /// <summary>
        /// The font-size property specifies the size of the font.
        /// </summary>
        FontSize,
        /// <summary>
        /// The font-style property specifies the normal, italic, or oblique face within a font family.
        /// </summary>
        FontStyle,
        /// <summary>
        /// The font-weight property specifies the weight of a font.
        /// </summary>
        FontWeight,
        /// <summary>
        /// The text-alignment property aligns the text in an element. 
        /// </summary>
        TextAlignment,
        /// <summary>
        /// The text-decoration property specifies the decoration added to text.
        /// </summary>
        TextDecoration,
        /// <summary>
        /// The vertical-align property sets the vertical alignment of the content in an element.
        /// </summary>
        VerticalAlign,
        /// <summary>
        /// The visibility property specifies whether or not an element is visible.
        /// </summary>
        Visibility,
        /// <summary>
        /// The padding property sets the padding area on all four sides of an element at once.  
        /// </summary>
        Padding,
        /// <summary>
        /// The margin property sets the margin area on all four sides of an element at once.  
        /// </summary>
        Margin,
        /// <summary>
        /// The border property sets all the border area on all four sides of an element at once.
        /// </summary>
        Border,
        /// <summary>
        /// The border-color property sets the color of the border on all four sides of an element at once.
        /// </summary>
        BorderColor,
        /// <summary>
        /// The list-style-type property specifies the list marker that shall be used for listbox.
        /// </summary>
        MarkerStyle,
        /// <summary>
        /// The width property sets the element's width.
        /// </summary>
        Width,
        /// <summary>
        /// The height property sets the element's height.
        /// </summary>
        Height,
        /// <summary>
        /// The line-height property sets the height of lines box.
        /// </summary>
        LineHeight,
        /// <summary>
        /// The border-collapse property specifies whether the cells inside a table have 
        /// their borders collapsed into a single border, or detached as in standard HTML.
        /// </summary>
        BorderCollapse,
        /// <summary>
        /// The border-spacing property specifies the distance that separates 
        /// adjoining cell borders in a table. This property applies only when border collapsing is separated.
        /// </summary>
        BorderSpacing,
        /// <summary>
        /// The list-style-image property specifies the list marker that shall be used for listbox.
        /// </summary>
        ListStyleImage,
        /// <summary>
        /// The text-indent property specifies the indentation of the first line of text in an element.
        /// </summary>
        TextIndent
    }
}
