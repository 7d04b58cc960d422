/*
 * Sets the action button on the soft keyboard for an Entry's native FormsEditText. It reads the
 * ReturnText from the ZenraTro.Effects.ReturnKeyEffect attached to the same element and maps it to
 * an ImeAction. Attaching applies that mapping. Detaching passes empty text, which resets the
 * button to Done.
 */
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Widget;
using System;
using System.Linq;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(ZenraTro.Droid.Effects.ReturnKeyEffect), nameof(ZenraTro.Droid.Effects.ReturnKeyEffect))]

namespace ZenraTro.Droid.Effects
{
    [Preserve(AllMembers = true)]
    internal sealed class ReturnKeyEffect : PlatformEffect
    {
        protected override void OnAttached() => SetKeyboardReturnButton();        

       protected override void OnDetached() => UnsetKeyboardReturnButton();        

        /// <summary>
        /// This only calls the base method, so changing ReturnText after attach doesn't update the
        /// keyboard.
        /// </summary>
        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            base.OnElementPropertyChanged(args);
        }       

        private void SetKeyboardReturnButton()
        {
            // Both type checks must pass, otherwise the keyboard is left unchanged.
            if (Control is FormsEditText editText && Element is Xamarin.Forms.Entry entry)
            {
                editText.ImeOptions = this.GetKeyboardButtonType(this.GetReturnText(Element));
            }
        }

        private void UnsetKeyboardReturnButton()
        {
            try
            {               
                if (Control is FormsEditText editText)
                {
                    editText.ImeOptions = this.GetKeyboardButtonType(string.Empty);
                }
            }
            catch (ObjectDisposedException obex)
            {
                // The control may already be disposed by the time the effect detaches, so the
                // exception is only logged.
                System.Diagnostics.Debug.WriteLine(obex);
            }
        }       

        private string GetReturnText(Xamarin.Forms.Element element)
        {
            // The first matching effect is used. If none is attached, the null-conditional falls
            // through to empty text.
            var returnKeyEffect = (ZenraTro.Effects.ReturnKeyEffect)Element.Effects.FirstOrDefault(e => e is ZenraTro.Effects.ReturnKeyEffect);
            if (!string.IsNullOrEmpty(returnKeyEffect?.ReturnText)) return returnKeyEffect.ReturnText;
            return string.Empty;
        }
        private ImeAction GetKeyboardButtonType(string returnText)
        {
            // Matching is case-insensitive: "next" gives Next. Empty or unknown text falls to
            // Done.
            switch (returnText.ToUpper())
            {
                case "GO":
                    return ImeAction.Go;
                case "NEXT":
                    return ImeAction.Next;
                case "SEND":
                    return ImeAction.Send;
                case "SEARCH":
                    return ImeAction.Search;
                case "DONE":
                    return ImeAction.Done;
                default:
                    return ImeAction.Done;
            }
        }
    }
}
