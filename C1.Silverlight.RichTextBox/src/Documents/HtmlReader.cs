/*
 * Turns an HTML string into a stream of tokens and exposes the current one through the HtmlNode
 * properties it inherits, which each Read overwrites. One position, _pos, moves forward through
 * the text. Read looks at what follows a '<' and hands off to ReadStartTag, ReadEndTag or a skip,
 * and sends everything else to ReadText or, inside script and style, to ReadRawText. State carried
 * from one Read to the next decides how later input is read: a pending end element for void and
 * self-closing tags, raw-text mode, the depth of open pre elements, whether output is at a line's
 * start, and the namespace prefixes declared so far. A caller that needs a token after the next
 * Read takes a Clone.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A forward-only reader of HTML (not XML): it takes unclosed, unquoted and upper-case markup
    /// as browsers do. Each <see cref="Read"/> moves to the next element, end element, text or
    /// whitespace; comments, declarations and processing instructions are skipped.
    /// </summary>
    internal class HtmlReader : HtmlNode
    {
        // Elements that never have content; the reader yields their end element at once, as it
        // does for a self-closing tag.
        static readonly HashSet<string> _voidTags = new HashSet<string>
        {
            "area", "base", "basefont", "br", "col", "embed", "frame", "hr", "img", "input", "link",
            "meta", "param", "source", "wbr"
        };

        // Tags that start a new line, so that whitespace right after them is not rendered.
        static readonly HashSet<string> _lineTags = new HashSet<string>
        {
            "html", "head", "body", "br", "hr", "p", "ul", "ol", "li", "table", "thead", "tbody",
            "tfoot", "tr", "td", "th", "col", "colgroup"
        };

        string _html;
        /// <summary>
        /// Index of the next unread character; it only moves forward, and Read returns false once
        /// it reaches the end of _html.
        /// </summary>
        int _pos;
        /// <summary>
        /// Set by a void or self-closing start tag; the next Read then returns an EndElement that
        /// keeps that tag's Name, CompleteName and Namespace and consumes no input.
        /// </summary>
        bool _pendingEnd;
        /// <summary>
        /// Lower-case name of the script or style element whose content is read next as raw text;
        /// null otherwise.
        /// </summary>
        string _rawTag;
        /// <summary>
        /// Number of open pre elements, so text stays preformatted until the outermost one closes;
        /// the check in ReadEndTag keeps a stray &lt;/pre&gt; from taking it below 0.
        /// </summary>
        int _preDepth;
        /// <summary>
        /// True from a pre start tag until the first text after it, so only that text loses a
        /// leading line break.
        /// </summary>
        bool _preStart;
        /// <summary>
        /// Starts true so whitespace at the start of the input is dropped; line tags and text
        /// ending in a space set it, so a space ending one token is not followed by another at the
        /// start of the next.
        /// </summary>
        bool _lineStart = true;
        /// <summary>
        /// Lower-case prefix to namespace URI; entries are only added or replaced, so a declaration
        /// holds for the rest of the input.
        /// </summary>
        Dictionary<string, string> _namespaces = new Dictionary<string, string>();

        public HtmlReader(string html)
        {
            _html = html ?? string.Empty;
        }

        /// <summary>
        /// Gets the name of the current element as written, with its prefix, in lower case
        /// (e.g. "o:p" or "?xml:namespace").
        /// </summary>
        public string CompleteName { get; private set; }

        /// <summary>
        /// Returns a copy of the current node that keeps its state when the reader moves on.
        /// </summary>
        public HtmlNode Clone()
        {
            return CloneNode();
        }

        /// <summary>
        /// Moves to the next node; returns false at the end of the input.
        /// </summary>
        public bool Read()
        {
            if (_pendingEnd)
            {
                _pendingEnd = false;
                NodeType = XmlNodeType.EndElement;
                // A fresh collection gives the end element no attributes and leaves any clone of
                // the start element with its own.
                Attributes = new HtmlAttributeCollection();
                return true;
            }
            while (_pos < _html.Length)
            {
                if (_rawTag != null)
                {
                    // ReadRawText returns false for empty content after clearing _rawTag, so the
                    // loop goes on and reads the end tag as a tag.
                    if (ReadRawText())
                    {
                        return true;
                    }
                    continue;
                }
                // A '<' at the end of the input, or followed by anything not handled below such as
                // a space or digit, is left to ReadText, which keeps it as text: "a < b" is one
                // text node.
                if (_html[_pos] == '<' && _pos + 1 < _html.Length)
                {
                    char c = _html[_pos + 1];
                    // After "<!" a comment is skipped past its "-->" and anything else past the
                    // next '>'; with the closer missing, End skips the rest of the input.
                    if (c == '!')
                    {
                        // comment, doctype or conditional section
                        _pos = string.CompareOrdinal(_html, _pos, "<!--", 0, 4) == 0
                            ? End(_html.IndexOf("-->", _pos + 4, StringComparison.Ordinal), 3)
                            : End(_html.IndexOf('>', _pos), 1);
                        continue;
                    }
                    if (c == '/')
                    {
                        if (_pos + 2 < _html.Length && char.IsLetter(_html[_pos + 2]))
                        {
                            ReadEndTag();
                            return true;
                        }
                        // "</" not followed by a letter, as in "</>" or "</ p>", yields no token
                        // and is skipped up to the next '>'.
                        _pos = End(_html.IndexOf('>', _pos), 1);
                        continue;
                    }
                    if (c == '?')
                    {
                        // "<?xml:namespace ... />" is an element; "<?xml version ...?>" is skipped
                        int k = _pos + 2;
                        while (k < _html.Length && IsNameChar(_html[k]))
                        {
                            k++;
                        }
                        // The colon search covers only the name just scanned; a found index is
                        // above 0 because _pos itself holds the '<'.
                        if (_html.IndexOf(':', _pos, k - _pos) > 0)
                        {
                            ReadStartTag();
                            return true;
                        }
                        _pos = End(_html.IndexOf('>', _pos), 1);
                        continue;
                    }
                    if (char.IsLetter(c))
                    {
                        ReadStartTag();
                        return true;
                    }
                }
                if (ReadText())
                {
                    return true;
                }
            }
            return false;
        }

        // ** Tags

        void ReadStartTag()
        {
            int i = _pos + 1;
            string name = ReadName(ref i);
            var attributes = new HtmlAttributeCollection();
            bool selfClosing = false;
            while (i < _html.Length)
            {
                char c = _html[i];
                if (c == '>')
                {
                    i++;
                    break;
                }
                // Both "/>" and "?>" end the tag, but only "/>" marks it self-closing.
                if ((c == '/' || c == '?') && i + 1 < _html.Length && _html[i + 1] == '>')
                {
                    selfClosing = c == '/';
                    i += 2;
                    break;
                }
                if (IsSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                // An attribute name stops at whitespace, '=', '>' or "/>"; a lone '/' or a quote
                // stays part of it.
                while (i < _html.Length && !IsSpace(_html[i]) && _html[i] != '=' && _html[i] != '>' && !(_html[i] == '/' && i + 1 < _html.Length && _html[i + 1] == '>'))
                {
                    i++;
                }
                // Only '=' can end a name before its first character here; stepping over it keeps
                // the loop moving.
                if (i == start)
                {
                    // a stray '=' or quote
                    i++;
                    continue;
                }
                string attrName = _html.Substring(start, i - start);
                // An attribute written without '=', such as "checked", gets an empty string, so
                // the indexer still tells it apart from an absent one, which gives null.
                string value = string.Empty;
                // Spaces may stand around '='; j only looks ahead, so without '=' i stays at the
                // name's end and the loop skips the spaces itself.
                int j = SkipSpaces(i);
                if (j < _html.Length && _html[j] == '=')
                {
                    i = SkipSpaces(j + 1);
                    value = ReadValue(ref i);
                }
                attributes.Add(attrName, value);
            }
            // When no closing '>' was found, i has reached the end and the rest of the input
            // belongs to this tag.
            _pos = i;

            // The prefix is resolved before the declarations below are recorded, so an xmlns on
            // this element applies from the next tag on.
            SetName(name);
            NodeType = XmlNodeType.Element;
            Value = string.Empty;
            Attributes = attributes;

            // namespace declarations: xmlns:o="..." or <?xml:namespace prefix="o" ns="..."?>
            foreach (var a in attributes)
            {
                if (a.Key.StartsWith("xmlns:", StringComparison.OrdinalIgnoreCase))
                {
                    _namespaces[a.Key.Substring(6).ToLowerInvariant()] = a.Value;
                }
            }
            if (CompleteName == "?xml:namespace" && attributes["prefix"] != null)
            {
                _namespaces[attributes["prefix"].ToLowerInvariant()] = attributes["ns"];
            }

            // Because of the else-if chain, a self-closing script, style or pre enters neither raw
            // mode nor pre mode.
            if (selfClosing || _voidTags.Contains(Name))
            {
                _pendingEnd = true;
            }
            else if (Name == "script" || Name == "style")
            {
                _rawTag = Name;
            }
            else if (Name == "pre")
            {
                _preDepth++;
                _preStart = true;
            }
            if (_lineTags.Contains(Name) || IsDiv)
            {
                _lineStart = true;
            }
        }

        void ReadEndTag()
        {
            int i = _pos + 2;
            string name = ReadName(ref i);
            // Anything between the name and '>', as in "</p foo>", is ignored; an end tag missing
            // its '>' takes the rest of the input.
            _pos = End(_html.IndexOf('>', i), 1);

            SetName(name);
            NodeType = XmlNodeType.EndElement;
            Value = string.Empty;
            Attributes = new HtmlAttributeCollection();
            if (Name == "pre" && _preDepth > 0)
            {
                _preDepth--;
            }
            if (_lineTags.Contains(Name) || IsDiv)
            {
                _lineStart = true;
            }
        }

        void SetName(string name)
        {
            // E.g. "O:P" gives CompleteName "o:p", Name "p" and the URI declared for "o", or null
            // when none was; with no colon, or a colon first, Namespace is null.
            CompleteName = name.ToLowerInvariant();
            int colon = CompleteName.IndexOf(':');
            string ns = null;
            if (colon > 0)
            {
                _namespaces.TryGetValue(CompleteName.Substring(0, colon), out ns);
            }
            Name = CompleteName.Substring(colon + 1);
            Namespace = ns;
        }

        string ReadName(ref int i)
        {
            int start = i;
            while (i < _html.Length && (IsNameChar(_html[i]) || (i == start && _html[i] == '?')))
            {
                i++;
            }
            return _html.Substring(start, i - start);
        }

        string ReadValue(ref int i)
        {
            if (i >= _html.Length)
            {
                return string.Empty;
            }
            char quote = _html[i];
            int start;
            if (quote == '"' || quote == '\'')
            {
                start = i + 1;
                // An unclosed quote takes the value to the end of the input.
                int end = _html.IndexOf(quote, start);
                if (end < 0)
                {
                    end = _html.Length;
                }
                i = Math.Min(end + 1, _html.Length);
                return _html.Substring(start, end - start);
            }
            start = i;
            // An unquoted value runs to whitespace or '>', so in "<br class=x/>" it is "x/".
            while (i < _html.Length && !IsSpace(_html[i]) && _html[i] != '>')
            {
                i++;
            }
            return _html.Substring(start, i - start);
        }

        // ** Text

        bool ReadText()
        {
            // text runs up to the next '<' that starts a tag, comment or declaration
            int end = _pos;
            while (true)
            {
                // The search starts one past _pos, so the text is never empty and a '<' at _pos
                // that Read did not take as a tag is kept as text; only '<' before a letter, '/',
                // '!' or '?' ends it.
                end = _html.IndexOf('<', end + 1);
                if (end < 0)
                {
                    end = _html.Length;
                    break;
                }
                if (end + 1 < _html.Length && IsTagStart(_html[end + 1]))
                {
                    break;
                }
            }
            string text = _html.Substring(_pos, end - _pos);
            _pos = end;

            if (_preDepth > 0)
            {
                // preformatted text keeps its spaces and line breaks, less a first line break
                text = text.Replace("\r\n", "\n").Replace('\r', '\n');
                if (_preStart && text.StartsWith("\n", StringComparison.Ordinal))
                {
                    text = text.Substring(1);
                }
                _preStart = false;
                if (text.Length == 0)
                {
                    return false;
                }
                SetText(XmlNodeType.Text, text);
                _lineStart = false;
                return true;
            }

            // outside pre each run of whitespace shows as one space, and none at a line's start
            var sb = new StringBuilder(text.Length);
            // Example with _lineStart true: "\n  Hello \t world\n" before "<p>" gives "Hello
            // world"; the leading run is dropped, the inner run becomes one space and the last
            // space goes because <p> starts a line.
            foreach (char c in text)
            {
                if (!IsSpace(c))
                {
                    sb.Append(c);
                }
                else if (sb.Length > 0 ? sb[sb.Length - 1] != ' ' : !_lineStart)
                {
                    sb.Append(' ');
                }
            }
            // _pos now holds the '<' that ended the text, so StartsLine looks at the tag that
            // follows.
            if (sb.Length > 0 && sb[sb.Length - 1] == ' ' && StartsLine(_pos))
            {
                // nor at a line's end
                sb.Length--;
            }
            text = sb.ToString();
            // A run of only whitespace becomes a Whitespace node, with an empty value when all of
            // it was dropped at a line's start; an empty value leaves _lineStart as it was.
            bool blank = text.Trim(' ').Length == 0;
            SetText(blank ? XmlNodeType.Whitespace : XmlNodeType.Text, text);
            if (text.Length > 0)
            {
                _lineStart = text[text.Length - 1] == ' ';
            }
            return true;
        }

        bool ReadRawText()
        {
            // script and style content is read as is up to its end tag
            int end = _html.IndexOf("</" + _rawTag, _pos, StringComparison.OrdinalIgnoreCase);
            // With no end tag the rest of the input is the content.
            if (end < 0)
            {
                end = _html.Length;
            }
            string text = _html.Substring(_pos, end - _pos);
            _pos = end;
            _rawTag = null;
            if (text.Length == 0)
            {
                return false;
            }
            bool blank = true;
            foreach (char c in text)
            {
                blank &= IsSpace(c);
            }
            SetText(blank ? XmlNodeType.Whitespace : XmlNodeType.Text, text);
            return true;
        }

        void SetText(XmlNodeType type, string text)
        {
            NodeType = type;
            Value = text;
            Name = string.Empty;
            CompleteName = string.Empty;
            Namespace = null;
            Attributes = new HtmlAttributeCollection();
        }

        // ** Helpers

        // whether a tag that starts a new line is at the position
        bool StartsLine(int i)
        {
            if (i + 1 >= _html.Length || _html[i] != '<')
            {
                return false;
            }
            i += _html[i + 1] == '/' ? 2 : 1;
            string name = ReadName(ref i).ToLowerInvariant();
            return _lineTags.Contains(name) || _divTags.Contains(name);
        }

        /// <summary>
        /// A missing closer (index -1) moves to the end of the input; otherwise just past the
        /// closer.
        /// </summary>
        int End(int index, int length)
        {
            return index < 0 ? _html.Length : index + length;
        }

        int SkipSpaces(int i)
        {
            while (i < _html.Length && IsSpace(_html[i]))
            {
                i++;
            }
            return i;
        }

        static bool IsTagStart(char c)
        {
            return char.IsLetter(c) || c == '/' || c == '!' || c == '?';
        }

        /// <summary>
        /// ':' counts as a name character, so a prefixed name such as "o:p" is read whole and split
        /// later by SetName.
        /// </summary>
        static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == ':' || c == '-' || c == '_' || c == '.';
        }

        // HTML whitespace; a no-break space is text
        static bool IsSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f';
        }
    }
}
