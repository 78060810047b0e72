// Stand-in for android.widget's CompoundButton, RadioButton and RadioGroup: a tap
// toggles the button; a radio group keeps one button checked and tells its listeners the checked id.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using AndroidHost;

namespace Android.Widget
{
    public abstract class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool isChecked;

        protected CompoundButton(Context context) : base(context) { }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>Its radio group hears of each change before the app's listeners.</summary>
        internal Action<CompoundButton> groupListener;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                groupListener?.Invoke(this);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        internal override bool HandlesTap() => PerformClick();

        internal override void OnInflate(Dictionary<string, string> attributes)
        {
            base.OnInflate(attributes);
            isChecked = attributes.TryGetValue("checked", out var c) && c == "true";
        }

        internal abstract string Mark { get; }

        internal override string Describe() => Mark + (Text != "" ? " " + ScreenPrinter.Quote(Text) : "");
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }

        /// <summary>A tap checks a radio button; it never unchecks it.</summary>
        public override void Toggle()
        {
            if (!Checked) Checked = true;
        }

        internal override string Mark => Checked ? "(x)" : "( )";
    }

    /// <summary>One checked radio button at most; `item ID N` taps its N-th radio button.</summary>
    public class RadioGroup : LinearLayout
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }

        bool protect;

        public RadioGroup(Context context) : base(context) { Orientation = Orientation.Vertical; }

        public int CheckedRadioButtonId { get; private set; } = -1;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        IEnumerable<RadioButton> Buttons => Descendants().OfType<RadioButton>();

        public override void AddView(View child, int index)
        {
            base.AddView(child, index);
            // This stub enrolls every radio button found anywhere under the added child, nested
            // layouts included; Android's RadioGroup only tracks radio buttons that are its direct
            // children.
            foreach (var b in child.Descendants().OfType<RadioButton>())
            {
                b.groupListener = OnButtonChanged;
                if (b.Checked)
                {
                    protect = true;
                    if (CheckedRadioButtonId != -1) SetChecked(CheckedRadioButtonId, false);
                    protect = false;
                    CheckedRadioButtonId = b.Id;
                }
            }
        }

        public override void RemoveView(View child)
        {
            // Unhooking also reaches every nested radio button here, matching how AddView hooked
            // them, but the checked id is left as it was.
            foreach (var b in child.Descendants().OfType<RadioButton>()) b.groupListener = null;
            base.RemoveView(child);
        }

        public void Check(int id)
        {
            if (id != -1 && id == CheckedRadioButtonId) return;
            protect = true;
            if (CheckedRadioButtonId != -1) SetChecked(CheckedRadioButtonId, false);
            if (id != -1) SetChecked(id, true);
            protect = false;
            SetCheckedId(id);
        }

        void SetChecked(int id, bool value)
        {
            var b = Buttons.FirstOrDefault(r => r.Id == id);
            if (b != null) b.Checked = value;
        }

        void OnButtonChanged(CompoundButton button)
        {
            if (protect || !button.Checked) return;
            protect = true;
            if (CheckedRadioButtonId != -1 && CheckedRadioButtonId != button.Id) SetChecked(CheckedRadioButtonId, false);
            protect = false;
            SetCheckedId(button.Id);
        }

        void SetCheckedId(int id)
        {
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
        }

        internal override void TapItem(int position)
        {
            var b = Buttons.Where(r => r.IsShown).ElementAtOrDefault(position) ?? throw new HostException(AppResources.Name(Id) + " has no option " + position);
            Phone.Tap(b);
        }
    }
}
