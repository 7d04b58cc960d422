/*
 * Builds the whole page in code and binds its header, case and description entries, file counts,
 * and photo and audio lists to the binding context.
 */
using ZenraTro.Controls;
using DLToolkit.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenraTro.Pages
{
    public partial class ImportSetDetailPage : ContentPage
    {
        ImportSetDetailPage ThisPage;
        StackLayout FieldListContainer;
        FloatingEntry CaseIdEntry;
        FloatingEntry ConfirmCaseIdEntry;
        FloatingEntry DescriptionEntry;
        StackLayout PhotoListContainer;
        /// <summary>
        /// Lays photos out in columns at least 110 wide, with rows 110 high.
        /// </summary>
        FlowListView PhotoFilesListView;
        ListView AudioFileListView;
        AudioPlayerControls PlayerControls;

        private void InitializeComponent()
        {
            ResourceDictionary resources = Application.Current.Resources;

            ThisPage = this;
            FieldListContainer = new StackLayout();
            CaseIdEntry = new FloatingEntry();
            ConfirmCaseIdEntry = new FloatingEntry();
            DescriptionEntry = new FloatingEntry();
            PhotoListContainer = new StackLayout();
            PhotoFilesListView = new FlowListView();
            AudioFileListView = new ListView();
            PlayerControls = new AudioPlayerControls();

            // The names the row templates look up.
            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ThisPage", ThisPage);
            nameScope.RegisterName("AudioFileListView", AudioFileListView);

            Title = "Import Details";

            var mainStackLayout = new StackLayout();

            // Header with case number, status, description and creation date
            var titleStackLayout = new StackLayout
            {
                Padding = new Thickness(6, 6, 6, 0),
                BackgroundColor = (Color)resources["ProfileBackgroundColor"]
            };

            var titleGrid = new Grid
            {
                RowSpacing = 6,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(12, 6, 12, 6),
                IsVisible = true,
                BackgroundColor = (Color)resources["ProfileBackgroundColor"]
            };
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var caseIdStackLayout = new StackLayout
            {
                IsVisible = true,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };

            var caseIdLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)resources["ProfileTagLabel"],
                IsVisible = false
            };
            caseIdLabel.SetBinding(Label.TextProperty, "CaseIdLabel");
            caseIdStackLayout.Children.Add(caseIdLabel);

            var caseIdValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)resources["ProfileNameLabel"],
                FontAttributes = FontAttributes.Bold
            };
            caseIdValueLabel.SetBinding(Label.TextProperty, "CaseId");
            caseIdStackLayout.Children.Add(caseIdValueLabel);
            titleGrid.Children.Add(caseIdStackLayout);

            var importSetStatusLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)resources["ProfileTagLabel"],
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(importSetStatusLabel, 0);
            Grid.SetColumn(importSetStatusLabel, 1);
            importSetStatusLabel.SetBinding(Label.TextProperty, "ImportSetModel.Status");
            importSetStatusLabel.SetBinding(Label.TextColorProperty, "Status",
                converter: (IValueConverter)resources["statusToColorConverter"]);
            titleGrid.Children.Add(importSetStatusLabel);

            var descriptionStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(0, 0, 0, 0)
            };
            Grid.SetRow(descriptionStackLayout, 1);
            Grid.SetColumn(descriptionStackLayout, 0);

            var importSetDescriptionValueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = (Style)resources["ProfileTagLabel"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            importSetDescriptionValueLabel.SetBinding(Label.TextProperty, "ImportSetDescription");
            descriptionStackLayout.Children.Add(importSetDescriptionValueLabel);
            titleGrid.Children.Add(descriptionStackLayout);

            var createdDateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Style = (Style)resources["ProfileTagLabel"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetRow(createdDateLabel, 1);
            Grid.SetColumn(createdDateLabel, 1);
            createdDateLabel.SetBinding(Label.TextProperty, "DT_Created",
                stringFormat: (string)resources["DateFormat"]);
            titleGrid.Children.Add(createdDateLabel);
            titleStackLayout.Children.Add(titleGrid);

            // Editable fields
            var detailFrame = new Frame
            {
                CornerRadius = 2f,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(6, 6, 6, 6),
                Margin = new Thickness(6, 0, 6, 0),
                HasShadow = false,
                BorderColor = Color.DarkGray,
                IsVisible = false
            };

            var detailFrameStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0)
            };

            var expandHideStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 0)
            };
            var expandHideTapGesture = new TapGestureRecognizer();
            expandHideTapGesture.SetBinding(TapGestureRecognizer.CommandProperty, "ExpandHideCommand");
            expandHideStackLayout.GestureRecognizers.Add(expandHideTapGesture);

            var expandHideLabel = new Label { HorizontalOptions = LayoutOptions.EndAndExpand };
            expandHideLabel.SetBinding(Label.TextProperty, "ExpandHideDetailText");
            expandHideStackLayout.Children.Add(expandHideLabel);
            detailFrameStackLayout.Children.Add(expandHideStackLayout);

            FieldListContainer.Orientation = StackOrientation.Vertical;
            FieldListContainer.Padding = new Thickness(0);
            FieldListContainer.Margin = new Thickness(0);
            FieldListContainer.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleDetail");

            var caseIdFieldGrid = new Grid();
            caseIdFieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            var confirmCaseIdColumn = new ColumnDefinition();
            confirmCaseIdColumn.SetBinding(ColumnDefinition.WidthProperty, "IsVisible",
                converter: (IValueConverter)resources["IsVisibleToGridLength"]);
            confirmCaseIdColumn.BindingContext = ConfirmCaseIdEntry;
            caseIdFieldGrid.ColumnDefinitions.Add(confirmCaseIdColumn);
            caseIdFieldGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Grid.SetColumn(CaseIdEntry, 0);
            CaseIdEntry.SetBinding(FloatingEntry.PlaceholderProperty, "CaseIdLabel");
            CaseIdEntry.SetBinding(FloatingEntry.TextProperty, "CaseId");
            CaseIdEntry.SetValue(FloatingEntry.ReturnTypeProperty, ReturnType.Next);
            CaseIdEntry.SetValue(FloatingEntry.NextTargetProperty, ConfirmCaseIdEntry);
            caseIdFieldGrid.Children.Add(CaseIdEntry);

            Grid.SetColumn(ConfirmCaseIdEntry, 1);
            ConfirmCaseIdEntry.SetBinding(FloatingEntry.PlaceholderProperty, "ConfirmCaseIdLabel");
            ConfirmCaseIdEntry.SetBinding(FloatingEntry.TextProperty, "ConfirmCaseId");
            ConfirmCaseIdEntry.SetValue(FloatingEntry.ReturnTypeProperty, ReturnType.Next);
            ConfirmCaseIdEntry.SetValue(FloatingEntry.NextTargetProperty, DescriptionEntry);
            caseIdFieldGrid.Children.Add(ConfirmCaseIdEntry);
            FieldListContainer.Children.Add(caseIdFieldGrid);

            DescriptionEntry.SetBinding(FloatingEntry.PlaceholderProperty, "ImportSetDescriptionLabel");
            DescriptionEntry.SetBinding(FloatingEntry.TextProperty, "ImportSetDescription");
            DescriptionEntry.SetValue(FloatingEntry.ReturnTypeProperty, ReturnType.Done);
            DescriptionEntry.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleImportSetDescription");
            FieldListContainer.Children.Add(DescriptionEntry);

            detailFrameStackLayout.Children.Add(FieldListContainer);
            detailFrame.Content = detailFrameStackLayout;
            titleStackLayout.Children.Add(detailFrame);
            mainStackLayout.Children.Add(titleStackLayout);
            mainStackLayout.Children.Add(new Separator());

            // File counts
            var statusStackLayout = new StackLayout { Padding = new Thickness(6) };
            statusStackLayout.Children.Add(new Label { Text = "Status", TextColor = Color.Gray });

            var fileCountGrid = new Grid { Padding = new Thickness(6) };
            fileCountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fileCountGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            fileCountGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fileCountGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            fileCountGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var submittedLabel = new Label { Text = "Files Submitted:", HorizontalTextAlignment = TextAlignment.End };
            Grid.SetRow(submittedLabel, 0);
            Grid.SetColumn(submittedLabel, 0);
            fileCountGrid.Children.Add(submittedLabel);

            var fileCountLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
            Grid.SetRow(fileCountLabel, 0);
            Grid.SetColumn(fileCountLabel, 1);
            fileCountLabel.SetBinding(Label.TextProperty, "FileCount");
            fileCountGrid.Children.Add(fileCountLabel);

            var uploadedLabel = new Label { Text = "Files Uploaded:", HorizontalTextAlignment = TextAlignment.End };
            Grid.SetRow(uploadedLabel, 1);
            Grid.SetColumn(uploadedLabel, 0);
            fileCountGrid.Children.Add(uploadedLabel);

            var uploadedFileCountLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
            Grid.SetRow(uploadedFileCountLabel, 1);
            Grid.SetColumn(uploadedFileCountLabel, 1);
            uploadedFileCountLabel.SetBinding(Label.TextProperty, "UploadedFileCount");
            fileCountGrid.Children.Add(uploadedFileCountLabel);

            var importedLabel = new Label { Text = "Files Imported:", HorizontalTextAlignment = TextAlignment.End };
            Grid.SetRow(importedLabel, 2);
            Grid.SetColumn(importedLabel, 0);
            fileCountGrid.Children.Add(importedLabel);

            var importedFileCountLabel = new Label { HorizontalTextAlignment = TextAlignment.Start };
            Grid.SetRow(importedFileCountLabel, 2);
            Grid.SetColumn(importedFileCountLabel, 1);
            importedFileCountLabel.SetBinding(Label.TextProperty, "ImportedFileCount");
            fileCountGrid.Children.Add(importedFileCountLabel);

            statusStackLayout.Children.Add(fileCountGrid);
            mainStackLayout.Children.Add(statusStackLayout);
            mainStackLayout.Children.Add(new Separator());

            // File lists
            var fileListStackLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(fileListStackLayout, 2);

            fileListStackLayout.Children.Add(new Separator { Margin = new Thickness(0, 6, 0, 0) });

            var fileTypeBar = new FileTypeBar
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                BackgroundColor = (Color)resources["ProfileBackgroundColor"]
            };
            fileTypeBar.SetBinding(FileTypeBar.PhotoFilesCountProperty, "PhotoFilesCount");
            fileTypeBar.SetBinding(FileTypeBar.AudioFilesCountProperty, "AudioFilesCount");
            fileTypeBar.SetBinding(FileTypeBar.VideoFilesCountProperty, "VideoFilesCount");
            fileTypeBar.SetBinding(FileTypeBar.IsVisibleAudioFileTypeProperty, "IsVisibleAudioFileType");
            fileTypeBar.SetBinding(FileTypeBar.IsVisibleVideoFileTypeProperty, "IsVisibleVideoFileType");
            fileTypeBar.SetBinding(FileTypeBar.SelectedFileTypeProperty, "SelectedFileType");
            fileTypeBar.SetBinding(FileTypeBar.FileTypeChangedCommandProperty, "FileTypeChangedCommand");
            fileListStackLayout.Children.Add(fileTypeBar);

            var fileTypeSeparator = new Separator { Margin = new Thickness(0, 0, 0, 1) };
            fileTypeSeparator.SetValue(BoxView.ColorProperty, Color.LightGray);
            fileListStackLayout.Children.Add(fileTypeSeparator);

            // Photos
            PhotoListContainer.Spacing = 0;
            PhotoListContainer.SetBinding(VisualElement.IsVisibleProperty, "IsVisiblePhotoFileList");
            PhotoListContainer.VerticalOptions = LayoutOptions.FillAndExpand;

            PhotoFilesListView.SeparatorVisibility = SeparatorVisibility.Default;
            PhotoFilesListView.HasUnevenRows = false;
            PhotoFilesListView.VerticalOptions = LayoutOptions.FillAndExpand;
            PhotoFilesListView.SetValue(FlowListView.FlowColumnMinWidthProperty, 110d);
            PhotoFilesListView.RowHeight = 110;
            PhotoFilesListView.SetBinding(FlowListView.FlowItemsSourceProperty, "PhotoFileList");
            PhotoFilesListView.SetBinding(FlowListView.FlowItemTappedCommandProperty, "FileItemTappedCommand");
            PhotoFilesListView.BackgroundColor = (Color)resources["ProfileBackgroundColor"];

            var photoFileTemplate = new DataTemplate();
            var photoFileTemplateLoader = new PhotoFileTemplateLoader
            {
                parentValues = new object[] { photoFileTemplate, PhotoFilesListView, PhotoListContainer, fileListStackLayout, mainStackLayout, this },
                root = this
            };
            ((IDataTemplate)photoFileTemplate).LoadTemplate = photoFileTemplateLoader.LoadDataTemplate;
            PhotoFilesListView.SetValue(FlowListView.FlowColumnTemplateProperty, photoFileTemplate);
            PhotoListContainer.Children.Add(PhotoFilesListView);

            var photoSelectorGrid = new Grid { BackgroundColor = Color.Black };
            photoSelectorGrid.SetBinding(VisualElement.IsVisibleProperty, "IsVisiblePhotoSelector");
            photoSelectorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            photoSelectorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            photoSelectorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            photoSelectorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            photoSelectorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            photoSelectorGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var selectedPhotoListLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Selected Photos",
                TextColor = (Color)resources["PrimaryColor"],
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                Margin = new Thickness(6, 0, 6, 0)
            };
            Grid.SetColumn(selectedPhotoListLabel, 0);
            Grid.SetColumnSpan(selectedPhotoListLabel, 5);
            photoSelectorGrid.Children.Add(selectedPhotoListLabel);

            var photoClearSelectionButton = new Button
            {
                Text = "Clear",
                Style = (Style)resources["FileSelectionButton"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(photoClearSelectionButton, 0);
            photoClearSelectionButton.SetBinding(Button.CommandProperty, "PhotoUnselectAllCommand");
            photoSelectorGrid.Children.Add(photoClearSelectionButton);

            var photoSelectAllButton = new Button
            {
                Text = "All",
                Style = (Style)resources["FileSelectionButton"],
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button)),
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetColumn(photoSelectAllButton, 1);
            photoSelectAllButton.SetBinding(Button.CommandProperty, "PhotoSelectAllCommand");
            photoSelectorGrid.Children.Add(photoSelectAllButton);

            var selectedPhotoCount = new Label
            {
                TextColor = (Color)resources["PrimaryColor"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                Margin = new Thickness(6, 0, 6, 0)
            };
            Grid.SetColumn(selectedPhotoCount, 2);
            Grid.SetColumnSpan(selectedPhotoCount, 2);
            selectedPhotoCount.SetBinding(Label.TextProperty, "SelectedPhotoCount", stringFormat: "{0}");
            photoSelectorGrid.Children.Add(selectedPhotoCount);

            var photoSelectorDotBoxView = new BoxView
            {
                IsVisible = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 1,
                Margin = new Thickness(0, 6, 0, 6),
                BackgroundColor = Color.Gray
            };
            Grid.SetColumn(photoSelectorDotBoxView, 3);
            photoSelectorGrid.Children.Add(photoSelectorDotBoxView);

            var photoEditButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                Text = "Edit",
                Style = (Style)resources["FileSelectionActionButton"]
            };
            Grid.SetColumn(photoEditButton, 3);
            Grid.SetColumnSpan(photoEditButton, 2);
            photoEditButton.SetBinding(Button.CommandProperty, "PhotoEditSelectedCommand");
            photoSelectorGrid.Children.Add(photoEditButton);

            var photoDeleteButton = new Button
            {
                HorizontalOptions = LayoutOptions.End,
                Text = "Delete",
                Style = (Style)resources["FileSelectionActionButton"]
            };
            Grid.SetColumn(photoDeleteButton, 4);
            Grid.SetColumnSpan(photoDeleteButton, 2);
            photoDeleteButton.SetBinding(Button.CommandProperty, "PhotoDeleteSelectedCommand");
            photoSelectorGrid.Children.Add(photoDeleteButton);

            PhotoListContainer.Children.Add(photoSelectorGrid);
            fileListStackLayout.Children.Add(PhotoListContainer);

            // Audio
            AudioFileListView.HasUnevenRows = true;
            AudioFileListView.SeparatorVisibility = SeparatorVisibility.None;
            AudioFileListView.SetBinding(ListView.ItemsSourceProperty, "AudioFileList");
            AudioFileListView.SetBinding(ItemTappedAttached.CommandProperty, "FileItemTappedCommand");
            AudioFileListView.SetBinding(VisualElement.IsVisibleProperty, "IsVisibleAudioFileList");
            AudioFileListView.BackgroundColor = (Color)resources["ProfileBackgroundColor"];

            var audioFileTemplate = new DataTemplate();
            var audioFileTemplateLoader = new AudioFileTemplateLoader
            {
                parentValues = new object[] { audioFileTemplate, AudioFileListView, fileListStackLayout, mainStackLayout, this },
                root = this
            };
            ((IDataTemplate)audioFileTemplate).LoadTemplate = audioFileTemplateLoader.LoadDataTemplate;
            AudioFileListView.ItemTemplate = audioFileTemplate;
            fileListStackLayout.Children.Add(AudioFileListView);

            var audioPlayerStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                Padding = new Thickness(0),
                Margin = new Thickness(0)
            };
            Grid.SetRowSpan(audioPlayerStackLayout, 3);
            audioPlayerStackLayout.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("BindingContext.IsVisible", source: PlayerControls));
            AbsoluteLayout.SetLayoutFlags(audioPlayerStackLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(audioPlayerStackLayout, new Rectangle(0, 0, 1, 1));

            PlayerControls.BackgroundColor = Color.Black;
            PlayerControls.Opacity = 1;
            audioPlayerStackLayout.Children.Add(PlayerControls);
            fileListStackLayout.Children.Add(audioPlayerStackLayout);

            mainStackLayout.Children.Add(fileListStackLayout);
            Content = mainStackLayout;
        }
    }
}
