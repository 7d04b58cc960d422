/*
 * Sets up the import-set detail page in code after its XAML controls are built. It attaches a
 * column template for the photo-file flow list, and it ties audio slide changes to the page
 * model's selected file and to playback. The page model is read from BindingContext on each
 * access, so it must be set before a slide changes or a scroll fires. Photo cells reach the page
 * model's command through the element named ThisPage. Their background color comes from page
 * resources, or from application resources when the page has none.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Acr.UserDialogs;
using FFImageLoading.Forms;
using DLToolkit.Forms.Controls;
using ZenraTro.Helpers;
using ZenraTro.Models;
using ZenraTro.Effects;
using ZenraTro.Controls;
using FreshMvvm;
using ZenraTro.PageModels;
using Plugin.Media;


namespace ZenraTro.Pages
{
    public partial class ImportSetDetailPage : ContentPage
    {
        /// <summary>
        /// Casts on every read, so a BindingContext of another type throws here.
        /// </summary>
        ImportSetDetailPageModel importSetDetailPageModel { get { return (ImportSetDetailPageModel)BindingContext; } }

        /// <summary>
        /// Page for one import set; fields, photo and audio controls are built in
        /// InitializeComponent.
        /// </summary>
        public ImportSetDetailPage()
        {
            // Builds the controls; any use of named elements must come after this
            // call.
            InitializeComponent ();

            // Photo cells come from the code-built template below, not from XAML.
            PhotoFilesListView.FlowColumnTemplate = CreatePhotoFileTemplate();

            PlayerControls.SlideChanged += async (object sender, AudioSlideChangedEventArgs e) =>
            {
                if(AudioFileListView.ItemsSource != null)
                {
                    // The cast assumes the list view is always bound to the list of the set's audio
                    // files; any other source type throws here.
                    var sourceList = (IList<ImportFileViewModel>)AudioFileListView.ItemsSource;
                    // An index past the end of the list is ignored, so the selected path stays the
                    // same and playback does not start.
                    if (e.NewSlideIndex < sourceList.Count)
                    {
                        var newIndex = e.NewSlideIndex;
                        ImportFileViewModel item = null;
                        // With exactly one file, entry 0 is taken directly.
                        if (sourceList.Count > 1)
                        {
                            item = sourceList[newIndex];
                        }
                        else
                        {
                            item = sourceList[0];
                        }
                        // The page model's path changes before playback is awaited.
                        importSetDetailPageModel.SelectedAudioFilePath = item.Model.LocalFilePath;

                        await PlayerControls.PlayAsync();
                    }
                }
            };
        }

        DataTemplate CreatePhotoFileTemplate()
        {
            // The factory runs once per realized cell, so each cell gets its own grid and image.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(2),
                    BackgroundColor = Color.White
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Decoding at a height of 100 device-independent units keeps each bitmap near the
                // size it is shown at.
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
                // The cell's own context is the file item, so the command is resolved through
                // ThisPage's BindingContext, and "." passes the item as the parameter.
                image.SetBinding(LongPressedEffect.CommandProperty, new Binding("BindingContext.FileItemDoubleTappedCommand", source: ThisPage));
                image.SetBinding(LongPressedEffect.CommandParameterProperty, new Binding("."));
                image.SetBinding(CachedImage.SourceProperty, new Binding("ImageUrl"));
                image.BackgroundColor = (Color)FindStaticResource("ProfileBackgroundColor");

                grid.Children.Add(image);
                return grid;
            });
        }

        object FindStaticResource(string key)
        {
            object value;
            // Page resources take precedence, and the application dictionary indexer is used only
            // when the page has no matching key.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Assumes the sender is a ScrollView.
        /// </summary>
        public void Scroll_Changed(object sender, EventArgs e)
        {
            // Mirrors the scrolled view's vertical offset into the page model on every scroll event.
            importSetDetailPageModel.ScrollPosition = ((ScrollView)sender).ScrollY;
        }
    }
}
