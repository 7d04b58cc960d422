/*
 * Removes the native background, and with it the underline, from an Android EditText when the
 * effect attaches.
 */
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportEffect(typeof(ZenraTro.Droid.Effects.NoBorderEntryEffect), nameof(ZenraTro.Droid.Effects.NoBorderEntryEffect))]

namespace ZenraTro.Droid.Effects
{
    class NoBorderEntryEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            var editText = Control as Android.Widget.EditText;
            editText.Background = null;
        }

        /// <summary>
        /// Nothing is put back here, so the background stays cleared after detaching.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
