/*
 * Wraps the framework check box so that each CheckedChanged event runs a bindable command with the
 * new state, and adds a bindable border colour and a plain Type setting.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenraTro.Controls
{
    /// <summary>
    /// A check box that runs CheckChangedCommand with the new state whenever it changes.
    /// </summary>
    public class CheckBox : Xamarin.Forms.CheckBox
    {
        public enum CheckType { Check, Cross }

        public static readonly BindableProperty CheckChangedCommandProperty = BindableProperty.Create(nameof(CheckChangedCommand), typeof(ICommand), typeof(CheckBox), null);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CheckBox), Color.Default);

        public CheckBox()
        {
            // Attached once per instance; a null command is skipped, and the command receives
            // e.Value, the new checked state, as a boxed bool.
            CheckedChanged += (s, e) => CheckChangedCommand?.Execute(e.Value);
        }

        public ICommand CheckChangedCommand { get => (ICommand)GetValue(CheckChangedCommandProperty); set => SetValue(CheckChangedCommandProperty, value); }
        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        /// <summary>
        /// Type is a plain CLR property, not a bindable one, so a XAML binding can't target it.
        /// </summary>
        public CheckType Type { get; set; }
    }
}
