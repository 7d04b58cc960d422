/*
 * Tints an Android Entry's compound drawables with the Entry's text color, registered under the
 * effect name "Xamarin.LineColorEffect". EffectsList.LineColor supplies the second half of that
 * name.
 */
using System;
using Android.Graphics.Drawables;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using VisualElement = Xamarin.Forms.VisualElement;
[assembly: ResolutionGroupName("Xamarin")]
[assembly: ExportEffect(typeof(ZenraTro.Effects.LineColorEffect), nameof(ZenraTro.Effects.LineColorEffect))]
namespace ZenraTro.Effects
{
	public static class EffectsList
	{
		public static string LineColor = nameof(LineColorEffect);
	}
}
namespace ZenraTro.Effects
{
	public class LineColorEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			try
			{
				var ctrl = (EditText)Control;
				var drawables = ctrl.GetCompoundDrawables();
				foreach(var drawable in drawables)
				{
				    // Slots for sides without a drawable are null. SrcAtop keeps each icon's shape
				    // and paints it in the color.
				    drawable?.SetColorFilter(((Entry)Element).TextColor.ToAndroid(), Android.Graphics.PorterDuff.Mode.SrcAtop);
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Debug.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Nothing is undone, so the tint stays after detaching.
		/// </summary>
		protected override void OnDetached()
		{
		}
	}
}
