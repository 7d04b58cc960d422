/*
 * Composes a small label above an Entry in a vertical stack. Text flows both ways: the bindable
 * Text pushes into the entry, and edits in the entry write back into Text. Label and IsRequired
 * both rebuild the label text, which gains " *" when required. When the keyboard's completion
 * fires, focus moves to NextTarget, reaching into another FloatingEntry's inner entry. Separator,
 * also declared here, is a light gray BoxView one unit high.
 */
using Xamarin.Forms;

namespace ZenraTro.Controls
{
    /// <summary>
    /// An entry with its label above it; Next moves on to NextTarget.
    /// </summary>
    public class FloatingEntry : ContentView
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(FloatingEntry), string.Empty,
            propertyChanged: (b, o, n) => ((FloatingEntry)b).UpdateLabel());
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(FloatingEntry), string.Empty,
            propertyChanged: (b, o, n) => ((FloatingEntry)b)._entry.Placeholder = (string)n);
        /// <summary>
        /// Two-way, so typing in the entry updates the bound source through Text.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(FloatingEntry), string.Empty, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((FloatingEntry)b)._entry.Text = (string)n);
        public static readonly BindableProperty IsRequiredProperty = BindableProperty.Create(nameof(IsRequired), typeof(bool), typeof(FloatingEntry), false,
            propertyChanged: (b, o, n) => ((FloatingEntry)b).UpdateLabel());
        public static readonly BindableProperty ReturnTypeProperty = BindableProperty.Create(nameof(ReturnType), typeof(ReturnType), typeof(FloatingEntry), ReturnType.Default,
            propertyChanged: (b, o, n) => ((FloatingEntry)b)._entry.ReturnType = (ReturnType)n);
        public static readonly BindableProperty NextTargetProperty = BindableProperty.Create(nameof(NextTarget), typeof(View), typeof(FloatingEntry), null);

        readonly Label _label = new Label { FontSize = 12 };
        readonly Entry _entry = new Entry();

        public FloatingEntry()
        {
            // Writing Text back runs TextProperty's change callback, which sets the entry to the
            // same string; an equal value raises no change, so the round trip ends there.
            _entry.TextChanged += (s, e) => Text = e.NewTextValue;
            // For another FloatingEntry its inner entry is focused so the keyboard lands in its
            // text field; any other view is focused as it is, and a null NextTarget does nothing.
            _entry.Completed += (s, e) => ((NextTarget as FloatingEntry)?._entry ?? NextTarget)?.Focus();
            Content = new StackLayout { Spacing = 0, Children = { _label, _entry } };
        }

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public bool IsRequired { get => (bool)GetValue(IsRequiredProperty); set => SetValue(IsRequiredProperty, value); }
        public ReturnType ReturnType { get => (ReturnType)GetValue(ReturnTypeProperty); set => SetValue(ReturnTypeProperty, value); }
        public View NextTarget { get => (View)GetValue(NextTargetProperty); set => SetValue(NextTargetProperty, value); }

        /// <summary>
        /// For example, Label "Name" with IsRequired true shows "Name *"; with it false, just
        /// "Name".
        /// </summary>
        void UpdateLabel() => _label.Text = IsRequired ? $"{Label} *" : Label;
    }

    /// <summary>
    /// A thin line between sections.
    /// </summary>
    public class Separator : BoxView
    {
        public Separator()
        {
            Color = Color.LightGray;
            // A height of 1 makes the box a thin line.
            HeightRequest = 1;
        }
    }
}
