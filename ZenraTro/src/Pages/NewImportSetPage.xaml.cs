/*
 * Builds, in code, the template for each photo cell on the import page. Each cell is a padded
 * white grid that stacks a cached, downsampled image, a hidden file-name label and a cross-style
 * checkbox. Item bindings read from the photo item, while command bindings use ThisPage as their
 * source so they reach the page's binding context. Colors come from the page's resources first,
 * then the application's.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FreshMvvm;
using Xamarin.Forms.PlatformConfiguration;
using FFImageLoading.Forms;
using ZenraTro.Effects;

namespace ZenraTro.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewImportSetPage : ContentPage
    {
		private DataTemplate CreatePhotoItemTemplate()
		{
			// The factory runs once per realized cell, so every item gets its own grid and
			// controls.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Padding = new Thickness(2),
					BackgroundColor = Color.White
				};
				// One star row and one star column put all three children in the same cell,
				// overlapping, and their alignment options place them within it.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var image = new CachedImage
				{
					Aspect = Aspect.AspectFill,
					HeightRequest = 100,
					DownsampleHeight = 100,
					DownsampleToViewSize = true,
					DownsampleUseDipUnits = true
				};
				AbsoluteLayout.SetLayoutFlags(image, AbsoluteLayoutFlags.All);
				AbsoluteLayout.SetLayoutBounds(image, new Rectangle(0, 0, 1, 1));
				image.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.FileItemDoubleTappedCommand", source: ThisPage));
				// "." binds the whole photo item, so the command receives the item itself.
				image.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));
				image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl"));
				image.BackgroundColor = GetColorResource("ProfileBackgroundColor");
				grid.Children.Add(image);

				var label = new Label
				{
					StyleId = "Label",
					HorizontalOptions = LayoutOptions.Fill,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.End,
					Opacity = 0.5,
					BackgroundColor = Color.Silver,
					IsVisible = false
				};
				label.SetBinding(Label.TextProperty, new Binding("FileName"));
				grid.Children.Add(label);

				var checkBox = new Controls.CheckBox();
				checkBox.SetBinding(Controls.CheckBox.IsCheckedProperty, new Binding("IsSelected"));
				checkBox.IsEnabled = true;
				checkBox.SetBinding(Controls.CheckBox.CheckChangedCommandProperty, new Binding("BindingContext.PhotoSelectionChangedCommand", source: ThisPage));
				checkBox.SetValue(Controls.CheckBox.ColorProperty, Color.White);
				checkBox.BorderColor = GetColorResource("PrimaryColor");
				checkBox.BackgroundColor = Color.Transparent;
				checkBox.HorizontalOptions = LayoutOptions.Start;
				checkBox.VerticalOptions = LayoutOptions.End;
				checkBox.HeightRequest = 30;
				checkBox.WidthRequest = 30;
				checkBox.Type = Controls.CheckBox.CheckType.Cross;
				grid.Children.Add(checkBox);

				return grid;
			});
		}

		private Color GetColorResource(string key)
		{
			// The page's dictionary takes priority. If neither dictionary holds the key, the
			// application indexer throws, and a value that is not a Color fails the cast.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Color)value;
			return (Color)Application.Current.Resources[key];
		}
	}
}
