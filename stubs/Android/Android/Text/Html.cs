// Stand-in for android.text.Html: FromHtml gives the text as a phone shows it, without the tags.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        ModeCompact = 63,
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        /// <summary>
        /// The flags are ignored: ModeCompact, which on Android separates paragraphs with one line
        /// break, still gets two here, and all styling is dropped.
        /// </summary>
        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            string text = Regex.Replace(source ?? "", @"\s+", " ");
            text = Regex.Replace(text, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</p>|</div>", "\n\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return new SpannedString(WebUtility.HtmlDecode(text).Trim());
        }
    }

    /// <summary>Styled text; here only its characters are kept.</summary>
    sealed class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;

        public SpannedString(string text) { this.text = text; }

        public char CharAt(int index) => text[index];
        public override string ToString() => text;
        public IEnumerator<char> GetEnumerator() => text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
