/*
 * Checks HtmlFilter in both directions: HTML text is parsed into a C1Document tree, and a document
 * is written back as HTML either with a style sheet of shared classes or with inline style
 * attributes. Facts compare the imported tree through Shape, read properties such as margins,
 * colours and fonts, and compare exported strings exactly, including the fixed CRLF line ends and
 * Environment.NewLine. Import can take a base address against which relative links and image
 * sources are resolved.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using C1.Silverlight.RichTextBox.Documents;
using Xunit;

namespace RichTextBox.Tests
{
    public class HtmlTests
    {
        // GetHtml ends some lines with AppendLine
        static readonly string NL = Environment.NewLine;

        /// <summary>
        /// A new filter is made for every import.
        /// </summary>
        static C1Document Import(string html, Uri baseUri = null)
        {
            return new HtmlFilter().ConvertToDocument(html, baseUri);
        }

        // the tree as text: Paragraph('Hello ' Span('bold'))
        static string Shape(C1TextElement e)
        {
            var run = e as C1Run;
            if (run != null)
                return "'" + run.Text.Replace("\n", "\\n") + "'";
            return e.GetType().Name.Substring(2) + "(" + string.Join(" ", e.Children.Select(Shape)) + ")";
        }

        /// <summary>
        /// Joins only the top-level blocks, so the document itself is not printed.
        /// </summary>
        static string Shape(C1Document doc)
        {
            return string.Join(" ", doc.Children.Select(Shape));
        }

        /// <summary>
        /// The cast fails the test with an exception for any brush that is not a SolidColorBrush.
        /// </summary>
        static Color ColorOf(Brush brush)
        {
            return ((SolidColorBrush)brush).Color;
        }

        [Fact]
        public void HtmlBecomesADocument()
        {
            // The <br> becomes a run of its own, the entities are decoded and <b> becomes a bold
            // Span.
            var doc = Import("<p>Hello <b>bold</b><br>world</p><p>&lt;2&gt;</p>");

            Assert.Equal("Paragraph('Hello ' Span('bold') '\\n' 'world') Paragraph('<2>')", Shape(doc));
            Assert.Equal(FontWeights.Bold, doc.Children[0].Children[1].FontWeight);
            // Imported paragraphs get a bottom margin of 10.
            Assert.Equal(new Thickness(0, 0, 0, 10), doc.Children[1].Margin);
        }

        [Fact]
        public void ADocumentBecomesHtml()
        {
            var link = new C1Hyperlink
            {
                NavigateUri = new Uri("http://x/?a=1&b=2"),
                Foreground = new SolidColorBrush(Colors.Blue),
                TextDecorations = C1TextDecorations.Underline
            };
            link.Children.Add(new C1Run { Text = "link" });
            var doc = new C1Document
            {
                new C1Paragraph { new C1Run { Text = "a < b " }, new C1Run { Text = "bold", FontWeight = FontWeights.Bold }, link }
            };

            // Text "<" and the "&" in the address are escaped, the bold run is written as <b>, and
            // the link's blue underline is not written as a style.
            Assert.Equal("<html>\r\n<body>\r\n<p>a &lt; b <b>bold</b><a href=\"http://x/?a=1&amp;b=2\">link</a></p>" + NL + "</body>\r\n</html>" + NL,
                new HtmlFilter().ConvertFromDocument(doc));
        }

        [Fact]
        public void RoundTrip_ExportImportExportGivesTheSameHtml()
        {
            // The source mixes a coloured heading, align and background on a paragraph, italic,
            // underline, a point font size, a roman ordered list and a bordered table.
            var doc = Import("<h1 style='color:#336699'>Title</h1><p align=right style='background-color:yellow'>Some <i>text</i>, <u>underlined</u> and " +
                "<span style='font-size:9pt'>small</span>.</p><ol type=I><li>one<li>two</ol>" +
                "<table style='border-collapse:collapse'><tr><td style='border:1px solid red;padding:2px 4px'>cell</td></tr></table>");
            var filter = new HtmlFilter();
            foreach (var encoding in new[] { HtmlEncoding.StyleSheet, HtmlEncoding.Inline })
            {
                var html = filter.ConvertFromDocument(doc, encoding);
                var again = filter.ConvertToDocument(html);

                // Exporting the reimported document gives the same HTML and the same tree, so a
                // second trip changes nothing, in both encodings.
                Assert.Equal(html, filter.ConvertFromDocument(again, encoding));
                Assert.Equal(Shape(doc), Shape(again));
            }
        }

        [Fact]
        public void StyleSheet_TagClassIdLegacyAndInlineStylesOverrideInThatOrder()
        {
            var doc = Import("<head><style>p { color:red; font-size:10pt } .c { color:green } #i { color:blue } .c.d { color:gray }</style></head>" +
                "<p>tag</p><p class=c>class</p><p class=c id=i>id</p><p class='c d'>two classes</p>" +
                "<p class=c id=i style='color:black'>inline</p><p><font id=i color=olive>x</font></p>");
            // ColorTranslator.ToHtml gives names for named colours, so red comes back as "Red".
            var colors = doc.Children.Take(5).Select(p => ColorTranslator.ToHtml(ColorOf(p.Foreground))).ToArray();

            Assert.Equal(new[] { "Red", "Green", "Blue", "Red", "Black" }, colors);
            // The tag rule's 10pt reaches all five paragraphs; 10pt is 10 / 0.75, about 13.33
            // pixels.
            Assert.All(doc.Children.Take(5), p => Assert.Equal(10 / 0.75, p.FontSize));
            // the id rule is weaker than the font tag's colour attribute
            Assert.Equal("Olive", ColorTranslator.ToHtml(ColorOf(doc.Children[5].Children[0].Foreground)));
        }

        [Fact]
        public void LegacyAttributes_FontImgAlignBgColorAndListTypeBecomeStyles()
        {
            // The base address ends in a page name, so relative sources resolve against its
            // directory.
            var doc = Import("<body bgColor=#ffcc00><p align=center><font face=\"Courier New\" size=+2 color=red>f</font>" +
                "<img src=a.png width=20 height=10 hspace=3 border=1><img src=b.png width=5></p><ol type=a><li>x</ol></body>",
                new Uri("http://host/dir/page.html"));
            var p = (C1Paragraph)doc.Children[0];
            var font = p.Children[0];
            var image = (Image)((C1InlineUIContainer)p.Children[1]).Child;
            var image2 = (Image)((C1InlineUIContainer)p.Children[2]).Child;

            Assert.Equal("#ffcc00", ColorTranslator.ToHtml(ColorOf(doc.Background)));
            Assert.Equal(C1TextAlignment.Center, p.TextAlignment);
            Assert.Equal(new FontFamily("Courier New"), font.FontFamily);
            // The font tag's size=+2 comes out as 24.
            Assert.Equal(24.0, font.FontSize);
            Assert.Equal(Colors.Red, ColorOf(font.Foreground));
            // hspace=3 sets only the left margin; border=1 becomes a thickness of 1.
            Assert.Equal(new Thickness(3, 0, 0, 0), p.Children[1].Margin);
            Assert.Equal(new Thickness(1), p.Children[1].BorderThickness);
            Assert.Equal(new Uri("http://host/dir/a.png"), ((BitmapImage)image.Source).UriSource);
            Assert.Equal(new[] { 20.0, 10.0 }, new[] { image.Width, image.Height });
            // With both width and height given the image is stretched to fill; with only a width
            // the height stays NaN and the stretch is another one.
            Assert.Equal(Stretch.Fill, image.Stretch);
            Assert.True(double.IsNaN(image2.Height));
            Assert.NotEqual(Stretch.Fill, image2.Stretch);
            // An image without a source is written with its width and an empty src attribute.
            Assert.Contains("<img width=\"7\" src=\"\"/>", new HtmlFilter().ConvertFromDocument(Import("<p><img width=7></p>")));
            // type=a on an ordered list becomes lower Latin markers.
            Assert.Equal(TextMarkerStyle.LowerLatin, ((C1List)doc.Children[1]).MarkerStyle);
        }

        [Fact]
        public void Lists_UnclosedItemsCloseAndNestedListsLoseTheirBottomMargin()
        {
            var doc = Import("<ul><li>a<ul><li>b<li>c</ul><li>d</ul><ol><li>e</ol>");

            // An unclosed li ends at the next li or at the list's end tag, and the nested list
            // stays inside item 'a'.
            Assert.Equal("List(ListItem('a' List(ListItem('b') ListItem('c'))) ListItem('d')) List(ListItem('e'))", Shape(doc));
            var outer = (C1List)doc.Children[0];
            // The outer list is indented 40 with a bottom margin of 10; the nested list keeps the
            // indent with no bottom margin.
            Assert.Equal(new Thickness(40, 0, 0, 10), outer.Margin);
            Assert.Equal(new Thickness(40, 0, 0, 0), outer.Children[0].Children[1].Margin);
            // Without a type, ul gives disc markers and ol decimal ones.
            Assert.Equal(TextMarkerStyle.Disc, outer.MarkerStyle);
            Assert.Equal(TextMarkerStyle.Decimal, ((C1List)doc.Children[1]).MarkerStyle);
        }

        [Fact]
        public void Tables_HeadAndFootGroupsKeepTheirPlaceAndColumnsTheirWidths()
        {
            var filter = new HtmlFilter();
            // The four columns give a percent width, a pixel width from the style, an unreadable
            // width and a percent with a fraction.
            var doc = filter.ConvertToDocument("<table><col width=50%><col style='width:30px;background-color:red'><col width=x>" +
                "<col style='width:12.5%'>" +
                "<tfoot><tr><td style='font-weight:bold'>f</td></tr></tfoot><tbody><tr><td colspan=2 rowspan=3>b</td></tr></tbody>" +
                "<thead><tr><th>h</th></tr></thead></table>");
            var table = (C1Table)doc.Children[0];

            // The groups come out as head, body and foot whatever their order in the source.
            Assert.Equal("Table(TableRowGroup(TableRow(TableCell('h'))) TableRowGroup(TableRow(TableCell('b'))) TableRowGroup(TableRow(TableCell('f'))))",
                Shape(doc));
            // The unreadable width "x" becomes Auto.
            Assert.Equal(new[] { new C1TableLength(50, C1TableUnitType.Percent), new C1TableLength(30), C1TableLength.Auto,
                new C1TableLength(12.5, C1TableUnitType.Percent) },
                table.Columns.Select(c => c.Width).ToArray());
            var cell = (C1TableCell)table.Children[1].Children[0].Children[0];
            Assert.Equal(new[] { 2, 3 }, new[] { cell.ColumnSpan, cell.RowSpan });
            Assert.Equal(FontWeights.Bold, table.Children[0].Children[0].Children[0].FontWeight);

            // the same numbers whatever the culture
            var culture = CultureInfo.CurrentCulture;
            // German formatting writes decimals with a comma; the export must still write 12.5,
            // and the culture is put back before the assertions.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var html = filter.ConvertFromDocument(doc, HtmlEncoding.Inline);
            CultureInfo.CurrentCulture = culture;
            // The column with an Auto width is written as a bare col, and the background colour is
            // written by name.
            Assert.Contains("<table><col style=\"width:50%;\"/><col style=\"width:30px; background-color:Red;\"/><col /><col style=\"width:12.5%;\"/>\r\n<thead>", html);
            // a cell whose style is just the built-in bold rule keeps it inline with the style sheet too
            Assert.Contains("<td style=\"font-weight:bold;\">f</td>", filter.ConvertFromDocument(doc));
            Assert.Contains("<td colspan=\"2\" rowspan=\"3\">b</td>", html);
            // The foot group is written after the body group.
            Assert.Contains("</tbody>\r\n<tfoot>", html);
        }

        [Fact]
        public void Links_ResolveAgainstTheBaseAddressAndKeepIdTitleAndTarget()
        {
            var doc = Import("<p><a href='../x.html?a=1&amp;b=2' target=_blank id=k title='a &amp; b'>x</a><a href='http://other/'>y</a>" +
                "<a href='~/z'>z</a><a name=n>plain</a></p>", new Uri("http://host/dir/sub/"));
            var links = doc.Children[0].Children.Cast<C1Hyperlink>().ToArray();

            // "../" from /dir/sub/ climbs to /dir/, and the "&amp;" in the href is decoded to "&".
            Assert.Equal(new Uri("http://host/dir/x.html?a=1&b=2"), links[0].NavigateUri);
            Assert.Equal("_blank", links[0].TargetName);
            Assert.Equal("k", links[0].Id);
            Assert.Equal("a & b", links[0].ToolTip);
            Assert.Equal(new Uri("http://other/"), links[1].NavigateUri);
            // "~/" resolves against the root of the host.
            Assert.Equal(new Uri("http://host/z"), links[2].NavigateUri);
            // An anchor with only a name still becomes a hyperlink, with no address.
            Assert.Null(links[3].NavigateUri);
            // Links get a blue foreground.
            Assert.Equal(Colors.Blue, ColorOf(links[0].Foreground));
        }

        [Fact]
        public void Whitespace_CollapsesBetweenInlinesAndGoesAtLineStartsAndEndsExceptInPre()
        {
            // Covers line breaks and indents inside a paragraph, runs of spaces and a tab between
            // inlines, a no-break space, a space before <br>, a space alone inside <i>, and a
            // <pre> block.
            var doc = Import("\r\n<p>\r\n  <b>a</b>   <i>b</i>\tc &nbsp; d <br>\r\n  e  </p>\r\n<p><b>f</b><i> </i>g</p>" +
                "<pre>\r\n x\r\n  y</pre>");

            // Spaces between inlines collapse to one, the tab folds into a space, the no-break
            // space stays as U+00A0, spaces at line starts and ends go, the lone space in <i>
            // stays, and <pre> becomes a Section keeping its indents but not its first line break.
            Assert.Equal("Paragraph(Span('a') ' ' Span('b') ' c \u00a0 d' '\\n' 'e') Paragraph(Span('f') Span(' ') 'g') Section(' x\\n  y')",
                Shape(doc));
        }

        [Fact]
        public void ScriptHeadAndOfficeTagsAreDropped()
        {
            // Head, title, scripts, a comment, an XML processing instruction and an office o:p tag
            // are in the source, plus a paragraph after </body>.
            var doc = Import("<html><head><title>T</title><script>document.write('<p>x</p>');</script></head>" +
                "<body><p>a<script type='text/javascript'>if (a < b) { }</script>b<!-- <p>note</p> -->" +
                "<?xml:namespace prefix = o ns = \"urn:schemas-microsoft-com:office:office\" /><o:p>c</o:p>d</p></body><p>after</p></html>");

            // Only the text of the o:p tag survives from those, and the paragraph after </body> is
            // dropped.
            Assert.Equal("Paragraph('a' 'b' 'c' 'd')", Shape(doc));
        }

        [Fact]
        public void Export_StyleSheetFormSharesClassesAndWritesBuiltInStylesAsPlainTags()
        {
            // rgb(0,128,0) and green are the same colour, 10px is 7.5pt and weight 700 is bold.
            var doc = Import("<p style='color:rgb(0,128,0)'>a</p><p style='color:green'>b</p>" +
                "<p style='margin:0 0 10px;font-weight:700;font-style:italic'><span style='text-decoration:underline;color:#0000FF'>c</span></p>");
            var filter = new HtmlFilter();

            // The first two paragraphs share class c0, since their colour is the same; property
            // names are written in alphabetical order, and the span's styles stay inline.
            Assert.Equal("<html>\r\n<head>\r\n\t<style type=\"text/css\">" +
                "\r\n\t\t.c0 { color:Green;margin-bottom:7.5pt; }" +
                "\r\n\t\t.c1 { font-style:italic;font-weight:bold;margin-bottom:7.5pt; }" +
                "\r\n\t</style>\r\n</head>\r\n<body>" +
                "\r\n<p class=\"c0\">a</p>\r\n<p class=\"c0\">b</p>\r\n<p class=\"c1\"><span style=\"color:Blue;text-decoration:underline;\">c</span></p>" +
                NL + "</body>\r\n</html>" + NL, filter.ConvertFromDocument(doc));
            // The inline form writes the same properties as a style attribute on the paragraph.
            Assert.Contains("<p style=\"font-style:italic;font-weight:bold;margin-bottom:7.5pt;\"><span style=\"color:Blue;text-decoration:underline;\">c</span></p>",
                filter.ConvertFromDocument(doc, HtmlEncoding.Inline));
        }
    }
}
