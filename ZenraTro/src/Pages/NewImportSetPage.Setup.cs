/*
 * Builds the code-side templates for the import-set upload page: a flow-column photo template and
 * an audio list whose rows are assembled in code. Each audio row's controls bind to its audio item
 * for display. Its play and remove commands instead bind through the page to the page's
 * BindingContext, with the row item as the parameter. The page also focuses the comments box when
 * a focus message arrives, and announces its toolbar title each time it appears.
 */
using System;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenraTro.Pages
{
    public partial class NewImportSetPage : ContentPage
    {
        public NewImportSetPage()
        {
            InitializeComponent();

            PhotoFilesListView.FlowColumnTemplate = CreatePhotoItemTemplate();
            // Each audio row also offers Remove on a long press.
            AudioFileListView.ItemTemplate = new DataTemplate(() =>
            {
                var cell = CreateAudioFileCell();
                var removeAction = new MenuItem { Text = "Remove", IsDestructive = true };
                // The binding source is the page, so the command comes from the page's view model
                // rather than from the audio item; the "." binding on the next line hands the
                // long-pressed item to it.
                removeAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.RemoveAudioCommand", source: this));
                removeAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                cell.ContextActions.Add(removeAction);
                return cell;
            });

            //set handler events
            MessagingCenter.Subscribe<object>(this, MessageServices.FocusCommentsTextBox, async (sender) =>
            {
                // The subscription is keyed to this page as subscriber, accepts any sender, and
                // asks for focus 200 ms after the message arrives rather than at once.
                await Task.Delay(200);
                txtComments.Focus();
            });
        }

        protected override void OnAppearing()
        {
            // Sent on every appearance, so returning to this page sets the title back to "Upload
            // Import Set" for whoever listens to DefaultToolbarTitleMessage.
            MessagingCenter.Send(this, MessageServices.DefaultToolbarTitleMessage, "Upload Import Set");
            base.OnAppearing();
        }

        private ViewCell CreateAudioFileCell()
        {
            // The star widths split the row 50:25:25, giving half to the name and a quarter each
            // to duration and play. The four auto rows hold name and duration, created time,
            // description and the separator.
            var grid = new Grid
            {
                RowSpacing = 0,
                Padding = new Thickness(4, 4, 4, 4),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            //selection background
            var background = new BoxView();
            // The highlight covers rows 0-2 only, so the separator row in row 3 never takes the
            // selection color.
            Grid.SetColumnSpan(background, 3);
            Grid.SetRowSpan(background, 3);
            // One trigger per IsSelected state swaps the box color, and the compared values are
            // given as text.
            background.Triggers.Add(CreateSelectionTrigger("False", "UnselectedBackgroundColor"));
            background.Triggers.Add(CreateSelectionTrigger("True", "SelectedBackgroundColor"));
            grid.Children.Add(background);

            var fileNameLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(fileNameLabel, 0);
            Grid.SetColumn(fileNameLabel, 0);
            fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
            grid.Children.Add(fileNameLabel);

            var durationLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(durationLabel, 0);
            Grid.SetColumn(durationLabel, 1);
            // TimeSpan custom formats need the colons escaped; a TimeSpan of 65 seconds would show
            // as 00:01:05.
            durationLabel.SetBinding(Label.TextProperty, new Binding("Duration", stringFormat: "{0:hh\\:mm\\:ss}"));
            grid.Children.Add(durationLabel);

            var playButton = new Button
            {
                Image = "ico_play_b.png",
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(playButton, 0);
            Grid.SetColumn(playButton, 2);
            Grid.SetRowSpan(playButton, 3);
            // Like Remove, Play takes its command from the page's view model and receives the
            // row's audio item as the parameter.
            playButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.PlayAudioCommand", source: this));
            playButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
            grid.Children.Add(playButton);

            var createdLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetRow(createdLabel, 1);
            Grid.SetColumn(createdLabel, 0);
            // Shows the abbreviated month and day, two spaces, then 24-hour time.
            createdLabel.SetBinding(Label.TextProperty, new Binding("DT_Created", stringFormat: "{0:MMM dd  HH:mm}"));
            grid.Children.Add(createdLabel);

            var descriptionLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetRow(descriptionLabel, 2);
            Grid.SetColumn(descriptionLabel, 0);
            Grid.SetColumnSpan(descriptionLabel, 3);
            descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
            grid.Children.Add(descriptionLabel);

            //separator line
            var separatorLayout = new StackLayout
            {
                Padding = new Thickness(0, 6, 0, 0),
                Orientation = StackOrientation.Horizontal,
                Spacing = 0
            };
            Grid.SetColumn(separatorLayout, 0);
            Grid.SetRow(separatorLayout, 3);
            Grid.SetColumnSpan(separatorLayout, 3);
            separatorLayout.Children.Add(new BoxView
            {
                Color = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1,
                Margin = new Thickness(0),
                IsVisible = true
            });
            grid.Children.Add(separatorLayout);

            return new ViewCell { View = grid };
        }

        /// <summary>
        /// The color is looked up once, when each cell is built, so a resource changed later does
        /// not reach cells already created.
        /// </summary>
        private DataTrigger CreateSelectionTrigger(string isSelected, string colorKey)
        {
            var trigger = new DataTrigger(typeof(BoxView))
            {
                Binding = new Binding("IsSelected"),
                Value = isSelected
            };
            trigger.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = FindResource(colorKey) });
            return trigger;
        }

        /// <summary>
        /// Looks in the page's own resources first, then in the application's, and returns null
        /// when neither holds the key.
        /// </summary>
        private object FindResource(string key)
        {
            object value = null;
            // Comparing to true sends a null Resources down the fallback path.
            if (Resources?.TryGetValue(key, out value) == true)
                return value;
            Application.Current?.Resources?.TryGetValue(key, out value);
            return value;
        }
    }
}
