/*
 * Builds list-row templates for the import set detail page in code. The audio loader makes a new
 * ViewCell on each call, with three context-menu actions and a four-row grid whose labels bind to
 * the row's item. The commands come from the BindingContext of named elements, found through the
 * page located in parentValues, and the row item itself is passed as the command parameter. The
 * photo loader instead asks the page held in root for its photo template.
 */
using System.Linq;
using ZenraTro.PageModels;
using Xamarin.Forms;

namespace ZenraTro.Pages {
  public partial class ImportSetDetailPage : ContentPage {
    private sealed partial class AudioFileTemplateLoader {
      /// <summary>
      /// Searched for the first ImportSetDetailPage. If it is null or holds no such page, the
      /// named-element lookups below also yield null.
      /// </summary>
      internal object[] parentValues;
      internal ImportSetDetailPage root;

      internal object LoadDataTemplate() {
        // The null-conditional chain means a missing page gives null sources rather than an
        // exception.
        var page = parentValues?.OfType<ImportSetDetailPage>().FirstOrDefault();
        var audioFileListView = page?.FindByName<object>("AudioFileListView");
        var thisPage = page?.FindByName<object>("ThisPage");

        var cell = new ViewCell();

        var playAudioAction = new MenuItem { Text = "Play", StyleId = "PlayAudioAction" };
        // The path reaches through the list view's BindingContext to the page-level command, since
        // the cell's own BindingContext is the row item.
        playAudioAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.PlayAudioCommand", source: audioFileListView));
        // The "." path passes the whole row item, so the command knows which file was chosen.
        playAudioAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
        cell.ContextActions.Add(playAudioAction);

        var editAudioAction = new MenuItem { Text = "Edit", StyleId = "EditAudioAction" };
        editAudioAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.EditAudioCommand", source: audioFileListView));
        editAudioAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
        cell.ContextActions.Add(editAudioAction);

        var removeAudioAction = new MenuItem { Text = "Remove", StyleId = "RemoveAudioAction" };
        removeAudioAction.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.RemoveAudioCommand", source: audioFileListView));
        removeAudioAction.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
        cell.ContextActions.Add(removeAudioAction);

        var grid = new Grid {
          RowSpacing = 0.0,
          Padding = new Thickness(4.0, 4.0, 4.0, 4.0)
        };
        // Star widths 50/25/25 split the space 2:1:1. For example, a 400-wide cell less 4+4
        // padding leaves 392, giving columns of 196, 98 and 98.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(25, GridUnitType.Star) });
        // Four auto-height rows hold the name, duration and button, then the created date, the
        // description and the separator line.
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var fileNameLabel = new Label {
          HorizontalTextAlignment = TextAlignment.Start,
          HorizontalOptions = LayoutOptions.StartAndExpand,
          FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
          FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(fileNameLabel, 0);
        Grid.SetRow(fileNameLabel, 0);
        fileNameLabel.SetBinding(Label.TextProperty, new Binding("FileName"));
        grid.Children.Add(fileNameLabel);

        var durationLabel = new Label {
          HorizontalTextAlignment = TextAlignment.Center,
          VerticalTextAlignment = TextAlignment.Center,
          FontAttributes = FontAttributes.Bold
        };
        Grid.SetColumn(durationLabel, 1);
        Grid.SetRow(durationLabel, 0);
        // The colons are escaped so the custom format treats them as literals. A value of 1 h 2
        // min 5 s shows as 01:02:05.
        durationLabel.SetBinding(Label.TextProperty, new Binding("Duration", stringFormat: "{0:hh\\:mm\\:ss}"));
        grid.Children.Add(durationLabel);

        var playButton = new Button {
          Image = "ico_play_b.png",
          FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
          VerticalOptions = LayoutOptions.Start,
          HorizontalOptions = LayoutOptions.End,
          BackgroundColor = Color.Transparent
        };
        Grid.SetColumn(playButton, 2);
        Grid.SetRow(playButton, 0);
        // Spans rows 0–2 so the button sits beside the name, date and description lines.
        Grid.SetRowSpan(playButton, 3);
        // This binds through the element named ThisPage, not the list view the context actions
        // use.
        playButton.SetBinding(Button.CommandProperty, new Binding("BindingContext.PlayAudioCommand", source: thisPage));
        playButton.SetBinding(Button.CommandParameterProperty, new Binding("."));
        grid.Children.Add(playButton);

        var createdLabel = new Label {
          HorizontalTextAlignment = TextAlignment.Start,
          HorizontalOptions = LayoutOptions.StartAndExpand,
          FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        Grid.SetColumn(createdLabel, 0);
        Grid.SetRow(createdLabel, 1);
        // The format has two spaces between date and time. In an English culture, 5 March at 14:07
        // shows as "Mar 05  14:07".
        createdLabel.SetBinding(Label.TextProperty, new Binding("DT_Created", stringFormat: "{0:MMM dd  HH:mm}"));
        grid.Children.Add(createdLabel);

        var descriptionLabel = new Label {
          HorizontalTextAlignment = TextAlignment.Start,
          HorizontalOptions = LayoutOptions.StartAndExpand,
          FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
        };
        Grid.SetColumn(descriptionLabel, 0);
        Grid.SetRow(descriptionLabel, 2);
        Grid.SetColumnSpan(descriptionLabel, 3);
        descriptionLabel.SetBinding(Label.TextProperty, new Binding("Description"));
        grid.Children.Add(descriptionLabel);

        var separatorLayout = new StackLayout {
          Orientation = StackOrientation.Vertical,
          Spacing = 0.0
        };
        Grid.SetColumn(separatorLayout, 0);
        Grid.SetRow(separatorLayout, 3);
        Grid.SetColumnSpan(separatorLayout, 3);
        // A 1-unit light gray BoxView spanning all three columns draws the line between rows.
        separatorLayout.Children.Add(new BoxView {
          Color = Color.LightGray,
          HorizontalOptions = LayoutOptions.FillAndExpand,
          HeightRequest = 1.0,
          Margin = new Thickness(0.0),
          IsVisible = true
        });
        grid.Children.Add(separatorLayout);

        // The grid becomes the cell's content, and the ViewCell is returned as the template's
        // content object.
        cell.View = grid;
        return cell;
      }
    }

    /// <summary>
    /// Builds photo rows from the template returned by root, so root must be set before
    /// LoadDataTemplate is called.
    /// </summary>
    private sealed class PhotoFileTemplateLoader {
      internal object[] parentValues;
      internal ImportSetDetailPage root;

      // Each photo cell is the page's own photo template.
      internal object LoadDataTemplate() => root.CreatePhotoFileTemplate().CreateContent();
    }
  }
}
