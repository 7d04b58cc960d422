/*
 * Adds the toolbar item to, or removes it from, its parent Page's ToolbarItems whenever IsVisible
 * changes, which gives a ToolbarItem a visibility that can be bound.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZenraTro.Controls {

    public class BindableToolbarItem : ToolbarItem {
        public BindableToolbarItem () {
            InitVisibility();
        }

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("BindableToolbarItem",
             typeof(bool), typeof(ToolbarItem), true, BindingMode.TwoWay, propertyChanged: OnIsVisibleChanged);

        public bool IsVisible {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        void InitVisibility() {
            // Applies the current value. The handler makes no change while the item has no parent.
            OnIsVisibleChanged(this, false, IsVisible);
        }

        /// <summary>
        /// Acts only when the parent is a Page with a ToolbarItems list. The Contains checks make a
        /// repeated value a no-op. Each add or remove is posted to the main thread, so it runs
        /// after this handler returns.
        /// </summary>
        static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue) {
            if(bindable is BindableToolbarItem item && item.Parent == null) {
                return;
            }
            if(bindable is BindableToolbarItem item2) {
                IList<ToolbarItem> items = (item2.Parent as Page)?.ToolbarItems;
                if(Object.Equals(items,null)) {
                    return;
                }
                if((bool)newvalue && !items.Contains(item2)) {
                    Device.BeginInvokeOnMainThread(() => {
                        items.Add(item2);
                    });
                } else if( !((bool)newvalue) && items.Contains(item2)) {
                    Device.BeginInvokeOnMainThread(() => {
                        items.Remove(item2);
                    });
                }
            }
        }
    }
}
