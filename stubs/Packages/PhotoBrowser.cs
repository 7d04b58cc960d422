// Stand-in for the Stormlion.PhotoBrowser package (not served by NuGet): Show opens a page that
// lists the photos from StartIndex, with the action button; Close returns from it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Stormlion.PhotoBrowser
{
    public class Photo
    {
        public string URL { get; set; }
        public string Title { get; set; }
    }

    public class PhotoBrowser
    {
        public List<Photo> Photos { get; set; } = new List<Photo>();
        public Action<int> ActionButtonPressed { get; set; }
        public int StartIndex { get; set; }

        public void Show()
        {
            var start = Math.Max(0, StartIndex);
            var list = new StackLayout();
            foreach (var photo in Photos.Skip(start))
                list.Children.Add(new Label { Text = $"{photo.Title} ({photo.URL})" });
            var action = new Button { Text = "Action" };
            action.Clicked += (s, e) => ActionButtonPressed?.Invoke(start);
            list.Children.Add(action);
            Application.Current.MainPage.Navigation.PushModalAsync(new ContentPage { Title = "Photos", Content = list });
        }

        public static void Close()
        {
            if (Application.Current.MainPage.Navigation.ModalStack.Count > 0)
                Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
