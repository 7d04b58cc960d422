using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenraTro
{
    public class ItemTappedAttached {
        
        /// <summary>
        /// The property is registered as "Command" but is read and set through GetItemTapped and
        /// SetItemTapped.
        /// </summary>
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached (
            "Command",                      // Name of the property
            typeof(ICommand),               // Type of value we want to store
            typeof(ListView),             // Type of the object this property is being attached to
            default(ICommand),         // Default value
            propertyChanged: OnItemTappedChanged);       // A call back when the value of this attached property changes

        public static ICommand GetItemTapped (BindableObject bindable)
        {
            return (ICommand)bindable.GetValue (CommandProperty);
        }
        /// <summary>
        /// Set the command for this property
        /// </summary>
        public static void SetItemTapped (BindableObject bindable, ICommand value)
        {
            bindable.SetValue (CommandProperty, value);
        }

        public static void OnItemTappedChanged (BindableObject bindable, object oldValue, object newValue)
        {
            ListView listView= bindable as ListView;

            if (listView != null) {
                
                // Removed before it is added, so the list keeps one handler however often the
                // value changes.
                listView.ItemTapped -= OnItemTapped;
                listView.ItemTapped += OnItemTapped;
            }
        }

        static void OnItemTapped (object sender, ItemTappedEventArgs e)
        {
            var bindable = sender as ListView;

            ICommand command = GetItemTapped (bindable);

            if (bindable != null) 
            {
                // Clears the selection so that tapping the same item again raises the event again.
                bindable.SelectedItem = null;
            }

            if (command != null && command.CanExecute (e.Item)){
                
                command.Execute (e.Item);
            }
        }
    }
}
