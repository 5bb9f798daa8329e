// Stand-in for the Android host (Mono.Android), namespace Android.Text: text with spans (objects attached to
// ranges of it), the text paint, and the input type flags.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0,
        ClassText = 1,
        ClassNumber = 2,
        TextVariationPassword = 128
    }

    [Flags]
    public enum SpanTypes
    {
        InclusiveExclusive = 17,
        InclusiveInclusive = 18,
        ExclusiveExclusive = 33,
        ExclusiveInclusive = 34
    }

    public class TextPaint : Paint
    {
    }

    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string text;
        private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> spans
            = new List<(Java.Lang.Object, int, int, SpanTypes)>();

        public SpannableString(string source)
        {
            text = source ?? throw new ArgumentNullException(nameof(source));
        }

        /// <summary>
        /// A copy of the text, and of its spans when it has any.
        /// </summary>
        public SpannableString(Java.Lang.ICharSequence source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            text = source.ToString();
            if (source is SpannableString spanned)
                spans.AddRange(spanned.spans);
        }

        public int Length()
        {
            return text.Length;
        }

        public char CharAt(int index)
        {
            return text[index];
        }

        /// <summary>
        /// The spans that overlap [start, end) and are instances of kind, in the order they were set.
        /// </summary>
        public Java.Lang.Object[] GetSpans(int start, int end, Java.Lang.Class kind)
        {
            return spans.Where(s => s.Start < end && s.End > start || (s.Start == s.End && s.Start >= start && s.Start <= end))
                .Where(s => kind == null || kind.Type.IsInstanceOfType(s.What))
                .Select(s => s.What).ToArray();
        }

        public int GetSpanStart(Java.Lang.Object what)
        {
            var index = IndexOf(what);
            return index < 0 ? -1 : spans[index].Start;
        }

        public int GetSpanEnd(Java.Lang.Object what)
        {
            var index = IndexOf(what);
            return index < 0 ? -1 : spans[index].End;
        }

        public SpanTypes GetSpanFlags(Java.Lang.Object what)
        {
            var index = IndexOf(what);
            return index < 0 ? 0 : spans[index].Flags;
        }

        public void RemoveSpan(Java.Lang.Object what)
        {
            var index = IndexOf(what);
            if (index >= 0)
                spans.RemoveAt(index);
        }

        /// <summary>
        /// Setting a span that is already attached moves it to the new range.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            if (start < 0 || end > text.Length || start > end)
                throw new IndexOutOfRangeException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
            var index = IndexOf(what);
            if (index >= 0)
                spans[index] = (what, start, end, flags);
            else
                spans.Add((what, start, end, flags));
        }

        public override string ToString()
        {
            return text;
        }

        private int IndexOf(Java.Lang.Object what)
        {
            return spans.FindIndex(s => ReferenceEquals(s.What, what));
        }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
        InputTypes InputType { get; }
    }
}
