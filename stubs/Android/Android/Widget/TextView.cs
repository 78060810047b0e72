// Stand-in for android.widget.TextView, EditText and Button, and the android.text types they use. Text
// changes reach text watchers and events as on a phone: before, on and after each change.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidHost;

namespace Android.Widget
{
    public class TextView : View
    {
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId)
            {
                Handled = handled;
                ActionId = actionId;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
        }

        string text = "";
        readonly List<ITextWatcher> watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }

        public event EventHandler<TextChangedEventArgs> BeforeTextChanged;
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text;
            set => SetText(value);
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => new Java.Lang.String(text);
            set => SetText(value?.ToString());
        }

        public string Hint { get; set; }
        public float TextSize { get; set; } = 14;
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public ImeAction ImeOptions { get; set; } = ImeAction.Unspecified;
        public PaintFlags PaintFlags { get; set; }
        /// <summary>
        /// Only TypeText honours this limit here, so SetText and Append can go past it; on Android
        /// a length filter also trims text given to setText.
        /// </summary>
        public int MaxLength { get; set; } = int.MaxValue;
        public IEditable EditableText => new Editable(this);
        public int Length() => text.Length;

        public void SetText(string value) => Replace(0, text.Length, value ?? "");
        public void Append(string value) => Replace(text.Length, text.Length, value ?? "");

        /// <summary>
        /// Colors are dropped in this stub, unlike Android, which applies them to the drawn text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetHintTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetTextIsSelectable(bool selectable) { }

        public void AddTextChangedListener(ITextWatcher watcher) => watchers.Add(watcher);
        public void RemoveTextChangedListener(ITextWatcher watcher) => watchers.Remove(watcher);

        /// <summary>Replaces text[start..end) by value and tells the watchers, as an edit on a phone does.</summary>
        internal void Replace(int start, int end, string value)
        {
            int before = end - start;
            var current = new Java.Lang.String(text);
            foreach (var w in watchers.ToArray()) w.BeforeTextChanged(current, start, before, value.Length);
            BeforeTextChanged?.Invoke(this, new TextChangedEventArgs(current, start, before, value.Length));
            // Bad bounds surface only here, from Substring, after the before-change callbacks have
            // run; Android's Editable.replace checks the range first and throws
            // IndexOutOfBoundsException.
            text = text.Substring(0, start) + value + text.Substring(end);
            var changed = new Java.Lang.String(text);
            foreach (var w in watchers.ToArray()) w.OnTextChanged(changed, start, before, value.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(changed, start, before, value.Length));
            var editable = new Editable(this);
            foreach (var w in watchers.ToArray()) w.AfterTextChanged(editable);
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
        }

        /// <summary>
        /// With no handler, Android moves focus on Next and closes the keyboard on Done; here
        /// nothing happens and false is returned.
        /// </summary>
        public bool OnEditorAction(ImeAction actionCode)
        {
            var args = new EditorActionEventArgs(false, actionCode);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        // A password field shows dots, as on a phone.
        internal override string Describe() =>
            Text != "" ? ScreenPrinter.Quote(InputType.HasFlag(InputTypes.TextVariationPassword) ? new string('•', Text.Length) : Text)
            : Hint != null ? "hint " + ScreenPrinter.Quote(Hint) : null;

        internal override void OnInflate(Dictionary<string, string> attributes)
        {
            if (attributes.TryGetValue("text", out var t)) text = AppResources.Text(t) ?? "";
            if (attributes.TryGetValue("hint", out var h)) Hint = AppResources.Text(h);
            if (attributes.TryGetValue("maxLength", out var m) && int.TryParse(m, out int max)) MaxLength = max;
            if (attributes.TryGetValue("imeOptions", out var ime))
                ImeOptions = ime.Contains("actionDone") ? ImeAction.Done : ime.Contains("actionNext") ? ImeAction.Next
                    : ime.Contains("actionSearch") ? ImeAction.Search : ime.Contains("actionSend") ? ImeAction.Send
                    : ime.Contains("actionGo") ? ImeAction.Go : ImeAction.Unspecified;
            // A numberPassword type lands on ClassNumber alone here, so its digits print in the
            // clear; Android gives it the number-password variation and hides them.
            if (attributes.TryGetValue("inputType", out var input))
                InputType = input.Contains("number") || input.Contains("phone") ? InputTypes.ClassNumber
                    : input.Contains("Password") ? InputTypes.ClassText | InputTypes.TextVariationPassword : InputTypes.ClassText;
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > Length()) throw new IndexOutOfRangeException("setSelection " + start + " out of range");
            OnSelectionChanged(start, stop);
        }

        protected virtual void OnSelectionChanged(int selStart, int selEnd) { }

        internal override string Describe() => base.Describe() ?? "\"\"";

        /// <summary>A user's typing: the field takes focus, is emptied, then gets each character at its end.</summary>
        internal override void TypeText(string text)
        {
            if (!Enabled) throw new HostException(AppResources.Name(Id) + " is disabled");
            RequestFocus();
            if (Length() > 0) Replace(0, Length(), "");
            foreach (char c in text)
                if (Length() < MaxLength) Replace(Length(), Length(), c.ToString());
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; Background = new Android.Graphics.Drawables.ColorDrawable(); }
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        TextVariationPassword = 128,
    }

    public interface ITextWatcher : Android.Runtime.IJavaObject
    {
        void AfterTextChanged(IEditable s);
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
    }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public interface IEditable : ISpanned
    {
        IEditable Delete(int st, int en);
    }

    /// <summary>The editable text of a TextView: its edits go through the view and reach its watchers.</summary>
    sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly Android.Widget.TextView view;

        public Editable(Android.Widget.TextView view) { this.view = view; }

        public IEditable Replace(int st, int en, string text) { view.Replace(st, en, text ?? ""); return this; }
        public IEditable Delete(int st, int en) => Replace(st, en, "");
        public char CharAt(int index) => view.Text[index];
        public override string ToString() => view.Text;
        public IEnumerator<char> GetEnumerator() => view.Text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(Java.Lang.ICharSequence text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Unspecified = 0,
        Go = 2,
        Search = 3,
        Send = 4,
        Next = 5,
        Done = 6,
    }
}
