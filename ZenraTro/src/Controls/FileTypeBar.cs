/*
 * Builds a one-row grid of three tappable tabs, each a name label followed by a count label, for
 * image, audio and video files. The index i ties Types, Names, _counts and _tabs together: each
 * count property rewrites _counts at its tab index, the two visibility properties show or hide
 * _tabs[1] and _tabs[2], and a tap stores the tab's type string in the two-way SelectedFileType
 * before running FileTypeChangedCommand with that string. Setting SelectedFileType from outside
 * changes nothing in the tabs themselves.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenraTro.Controls
{
    /// <summary>
    /// Tabs for the photo, audio and video lists with their counts; a tap selects that type and
    /// runs FileTypeChangedCommand with it.
    /// </summary>
    public class FileTypeBar : ContentView
    {
        /// <summary>
        /// The tab index passed here must match the position in Types: 0 is image, 1 audio, 2
        /// video.
        /// </summary>
        public static readonly BindableProperty PhotoFilesCountProperty = CountProperty(nameof(PhotoFilesCount), 0);
        public static readonly BindableProperty AudioFilesCountProperty = CountProperty(nameof(AudioFilesCount), 1);
        public static readonly BindableProperty VideoFilesCountProperty = CountProperty(nameof(VideoFilesCount), 2);
        /// <summary>
        /// Only the audio and video tabs can be hidden; the photo tab has no such property.
        /// </summary>
        public static readonly BindableProperty IsVisibleAudioFileTypeProperty = BindableProperty.Create(nameof(IsVisibleAudioFileType), typeof(bool), typeof(FileTypeBar), true,
            propertyChanged: (b, o, n) => ((FileTypeBar)b)._tabs[1].IsVisible = (bool)n);
        public static readonly BindableProperty IsVisibleVideoFileTypeProperty = BindableProperty.Create(nameof(IsVisibleVideoFileType), typeof(bool), typeof(FileTypeBar), true,
            propertyChanged: (b, o, n) => ((FileTypeBar)b)._tabs[2].IsVisible = (bool)n);
        /// <summary>
        /// Starts on the image type; two-way, so a tap writes the new type back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty SelectedFileTypeProperty = BindableProperty.Create(nameof(SelectedFileType), typeof(string), typeof(FileTypeBar), FileTypeValues.ImageFile, BindingMode.TwoWay);
        public static readonly BindableProperty FileTypeChangedCommandProperty = BindableProperty.Create(nameof(FileTypeChangedCommand), typeof(ICommand), typeof(FileTypeBar), null);

        /// <summary>
        /// Types and Names are parallel arrays; their length fixes the number of tabs, grid columns
        /// and count labels.
        /// </summary>
        static readonly string[] Types = { FileTypeValues.ImageFile, FileTypeValues.AudioFile, FileTypeValues.VideoFile };
        static readonly string[] Names = { "Photos", "Audio", "Video" };

        readonly Label[] _counts = new Label[Types.Length];
        readonly StackLayout[] _tabs = new StackLayout[Types.Length];

        public FileTypeBar()
        {
            var grid = new Grid { ColumnSpacing = 0 };
            for (int i = 0; i < Types.Length; i++)
            {
                // The tap lambda captures this local, not i: a for loop's i is one variable shared
                // by all iterations, so a captured i would read 3 after the loop and index past
                // Types.
                var type = Types[i];
                // Starts at "0" to match the count properties' default of 0, for which no change
                // callback runs.
                _counts[i] = new Label { Text = "0" };
                _tabs[i] = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = Names[i] }, _counts[i] } };
                _tabs[i].GestureRecognizers.Add(new TapGestureRecognizer(v => OnTapped(type)));
                // Places tab i in column i of row 0, so the tabs appear in Types order.
                grid.Children.Add(_tabs[i], i, 0);
            }
            Content = grid;
        }

        public int PhotoFilesCount { get => (int)GetValue(PhotoFilesCountProperty); set => SetValue(PhotoFilesCountProperty, value); }
        public int AudioFilesCount { get => (int)GetValue(AudioFilesCountProperty); set => SetValue(AudioFilesCountProperty, value); }
        public int VideoFilesCount { get => (int)GetValue(VideoFilesCountProperty); set => SetValue(VideoFilesCountProperty, value); }
        public bool IsVisibleAudioFileType { get => (bool)GetValue(IsVisibleAudioFileTypeProperty); set => SetValue(IsVisibleAudioFileTypeProperty, value); }
        public bool IsVisibleVideoFileType { get => (bool)GetValue(IsVisibleVideoFileTypeProperty); set => SetValue(IsVisibleVideoFileTypeProperty, value); }
        public string SelectedFileType { get => (string)GetValue(SelectedFileTypeProperty); set => SetValue(SelectedFileTypeProperty, value); }
        public ICommand FileTypeChangedCommand { get => (ICommand)GetValue(FileTypeChangedCommandProperty); set => SetValue(FileTypeChangedCommandProperty, value); }

        /// <summary>
        /// n is the new int; for example, setting AudioFilesCount to 5 makes _counts[1].Text "5".
        /// </summary>
        static BindableProperty CountProperty(string name, int tab) => BindableProperty.Create(name, typeof(int), typeof(FileTypeBar), 0,
            propertyChanged: (b, o, n) => ((FileTypeBar)b)._counts[tab].Text = n.ToString());

        /// <summary>
        /// The property is set before the command runs, so bindings already hold the new type when
        /// the command executes.
        /// </summary>
        void OnTapped(string type)
        {
            SelectedFileType = type;
            FileTypeChangedCommand?.Execute(type);
        }
    }
}
