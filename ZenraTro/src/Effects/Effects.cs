using System.Windows.Input;
using Xamarin.Forms;

namespace ZenraTro.Effects
{
    /// <summary>
    /// Sets the keyboard's return key on the platform from ReturnText ("Go", "Next", "Send",
    /// "Search" or "Done").
    /// </summary>
    public class ReturnKeyEffect : RoutingEffect
    {
        public ReturnKeyEffect() : base("Xamarin.ReturnKeyEffect")
        {
        }

        public string ReturnText { get; set; }
    }

    /// <summary>
    /// The command that a long press on the view runs, with its parameter.
    /// </summary>
    public class LongPressedEffect : RoutingEffect
    {
        public LongPressedEffect() : base("Xamarin.LongPressedEffect")
        {
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(LongPressedEffect), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);
        public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);
        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);
    }
}
