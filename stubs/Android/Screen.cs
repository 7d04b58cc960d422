// Stand-in for Android's screen and touch, and for the Xamarin.Forms.Platform.Android types that
// the app's Android part uses. LoadApplication starts the app and runs a text screen: after each
// input, once the app is idle, it prints the shown page (title, toolbar items, then the visible
// elements in order) and numbers what can be tapped or typed into. Input lines: "N" taps element N,
// "N text" types into entry N, "hold N" long-presses it, "back", "quit". Dialogs print their text
// and read their answer. It knows Xamarin.Forms elements, not this app's pages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.Content;
using Xamarin.Forms.Internals;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from Activity here, whereas the Xamarin.Forms class derives from AppCompatActivity;
    /// LoadApplication is its only member.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>
        /// Starts the application and shows it until "quit" or the end of input.
        /// </summary>
        protected void LoadApplication(Application application)
        {
            // Unlike Xamarin.Forms, whose LoadApplication sets up the platform and returns, this
            // call blocks. The text screen runs the app's main loop until "quit", the end of input
            // or the loop quitting. It then sends Disappearing to the shown page and Sleep to the
            // app.
            new TextScreen(this, Forms.Loop, application).Run();
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, AView>
    {
    }

    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self) =>
            new global::Android.Graphics.Color((byte)(byte.MaxValue * self.R), (byte)(byte.MaxValue * self.G), (byte)(byte.MaxValue * self.B), (byte)(byte.MaxValue * self.A));
    }

    sealed class TextScreen
    {
        static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(100);
        static List<(BindableProperty Command, BindableProperty Parameter)> s_longPressProperties;

        readonly Context _context;
        readonly MainLoop _loop;
        readonly Application _app;
        readonly TextReader _in = Console.In;
        readonly TextWriter _out = Console.Out;
        readonly Queue<Func<bool>> _dialogs = new Queue<Func<bool>>();
        readonly List<Target> _targets = new List<Target>();
        Page _shown;
        Page _printed;
        bool _ended;

        public TextScreen(Context context, MainLoop loop, Application app)
        {
            _context = context;
            _loop = loop;
            _app = app;
        }

        public void Run()
        {
            // Dialogs arrive through these MessagingCenter signals, as they do for the Android
            // platform. Here they are queued and answered on the console by Run between loop
            // steps, not shown as platform dialogs. End of input at an answer ends the run.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _dialogs.Enqueue(() => Alert(args)));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => _dialogs.Enqueue(() => Prompt(args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _dialogs.Enqueue(() => ActionSheet(args)));
            try
            {
                Show();
                _app.SendStart();
                while (Settle() && !_ended)
                {
                    if (_dialogs.Count > 0)
                    {
                        _ended = !_dialogs.Dequeue()();
                        continue;
                    }
                    Print();
                    var line = Read();
                    if (line == null || line.Trim() == "quit")
                        break;
                    Handle(line.Trim());
                }
                _shown?.SendDisappearing();
                _app.SendSleep();
            }
            finally
            {
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            }
        }

        /// <summary>
        /// Runs the app's work until it is idle or a dialog waits; false once the app quits.
        /// </summary>
        bool Settle()
        {
            while (!_loop.IsQuitting)
            {
                Show();
                if (_dialogs.Count > 0)
                    return true;
                if (_loop.RunNext())
                    continue;
                if (_loop.IsIdle(Quiet))
                    return true;
                _loop.Wait(TimeSpan.FromMilliseconds(10));
            }
            return false;
        }

        /// <summary>
        /// Follows the main page, its navigation stack and the modal pages: the pages become
        /// platform-enabled, and the page that comes into view appears as the one before it goes.
        /// </summary>
        void Show()
        {
            var main = _app.MainPage;
            if (main == null)
                return;
            var modals = main.Navigation.ModalStack;
            var shown = modals.LastOrDefault() ?? main;
            while (shown is IPageContainer<Page> container && container.CurrentPage != null)
                shown = container.CurrentPage;
            if (shown == _shown)
                return;
            // Pages get only IsPlatformEnabled here; no renderer is created and this code lays
            // nothing out, whereas on Android each page gets a renderer. Show sends Appearing and
            // Disappearing itself when the topmost page changes.
            foreach (var page in new[] { main }.Concat(modals).SelectMany(p => p is NavigationPage nav ? new[] { p }.Concat(nav.Pages) : new[] { p }))
                page.IsPlatformEnabled = true;
            var gone = _shown;
            _shown = shown;
            gone?.SendDisappearing();
            shown.SendAppearing();
        }

        void Print()
        {
            _targets.Clear();
            _printed = _shown;
            var busy = _shown.IsBusy || _app.MainPage.IsBusy ? " (busy)" : string.Empty;
            _out.WriteLine();
            _out.WriteLine($"=== {_shown.Title} ==={busy}");
            foreach (var item in _shown.ToolbarItems)
                Add($"toolbar {Caption(item.Text, item.IconImageSource)}", item.IsEnabled, _ => ((IMenuItemController)item).Activate());
            foreach (var child in Children(_shown))
                Visit(child, false);
        }

        /// <summary>
        /// Prints an element and what it holds; inside a tappable element or a list row its
        /// labels are already part of that line, so only what can be used on its own is numbered.
        /// </summary>
        void Visit(Element element, bool inTarget)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            AttachEffects(element);
            switch (element)
            {
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                    Add($"tap {Text(view)}", view.IsEnabled, _ => tap.SendTapped(view), LongPress(view));
                    foreach (var child in Children(view))
                        Visit(child, true);
                    return;
                case Label label:
                    if (!inTarget && !string.IsNullOrEmpty(LabelText(label)))
                        _out.WriteLine($"    {LabelText(label)}");
                    return;
                case Entry entry:
                    // Typing sets Text in one step, so TextChanged fires once with the whole
                    // string, not once per keystroke as on a device.
                    Add($"entry {entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}", entry.IsEnabled, text => entry.Text = text ?? string.Empty);
                    return;
                case Editor editor:
                    Add($"editor {editor.Placeholder}: {editor.Text}", editor.IsEnabled, text => editor.Text = text ?? string.Empty);
                    return;
                case Button button:
                    Add($"button {Caption(button.Text, button.ImageSource)}", button.IsEnabled, _ => ((IButtonController)button).SendClicked());
                    return;
                case CheckBox box:
                    Add(box.IsChecked ? "[x]" : "[ ]", box.IsEnabled, _ => box.IsChecked = !box.IsChecked);
                    return;
                case Picker picker:
                    Add($"picker {picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : string.Empty)}", picker.IsEnabled,
                        _ => Choose(picker.Title, picker.Items.ToList(), index => picker.SelectedIndex = index));
                    return;
                case ProgressBar bar:
                    if (!inTarget)
                        _out.WriteLine($"    progress {bar.Progress * 100:0}%");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        _out.WriteLine("    (busy)");
                    return;
                case ListView list:
                    if (list.IsPullToRefreshEnabled)
                        Add("list: pull to refresh", list.IsEnabled, _ => list.BeginRefresh());
                    Rows(list);
                    return;
            }
            foreach (var child in Children(element))
                Visit(child, inTarget);
        }

        /// <summary>
        /// A row shows its labels, can be tapped where the list selects, and offers its context
        /// actions on a long press.
        /// </summary>
        void Rows(ListView list)
        {
            var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < cells.Count; i++)
            {
                var index = i;
                var cell = cells[i];
                var content = (cell as ViewCell)?.View;
                var actions = cell.ContextActions;
                var selects = list.SelectionMode != ListViewSelectionMode.None;
                if (!selects && actions.Count == 0)
                {
                    Visit(content, false);
                    continue;
                }
                var text = cell is TextCell textCell ? $"{textCell.Text} {textCell.Detail}".Trim() : Text(content);
                var mark = actions.Count > 0 ? $" (hold: {string.Join(", ", actions.Select(a => a.Text))})" : string.Empty;
                Action hold = actions.Count > 0
                    ? () => Choose("Actions", actions.Select(a => a.Text).ToList(), k => ((IMenuItemController)actions[k]).Activate())
                    : LongPress(content);
                Add($"row {text}{mark}", cell.IsEnabled, _ =>
                {
                    if (selects)
                        list.NotifyRowTapped(index, cell);
                }, hold);
                Visit(content, true);
            }
        }

        void Handle(string line)
        {
            if (line == "back")
            {
                if (_app.MainPage.Navigation.ModalStack.Count > 0)
                    _app.MainPage.Navigation.PopModalAsync();
                else
                    _app.MainPage.SendBackButtonPressed();
                return;
            }
            var hold = line.StartsWith("hold ");
            var rest = hold ? line.Substring(5).Trim() : line;
            var space = rest.IndexOf(' ');
            var number = space < 0 ? rest : rest.Substring(0, space);
            var text = space < 0 ? null : rest.Substring(space + 1);
            if (!int.TryParse(number, out var n) || n < 1 || n > _targets.Count)
            {
                _out.WriteLine($"(no element {number})");
                return;
            }
            var target = _targets[n - 1];
            if (!target.Enabled)
                _out.WriteLine($"({n} is off)");
            else if (!hold)
                target.Act(text);
            else if (target.Hold != null)
                target.Hold();
            else
                _out.WriteLine($"({n} has nothing to hold)");
        }

        bool Alert(AlertArguments args)
        {
            Heading(args.Title, args.Message);
            var single = args.Accept == null || args.Cancel == null;
            _out.WriteLine(single ? $"(Enter: {args.Cancel ?? args.Accept})" : $"(y: {args.Accept}, n: {args.Cancel})");
            var answer = Read();
            if (answer == null)
                return false;
            args.SetResult(!single && answer.Trim().Equals("y", StringComparison.OrdinalIgnoreCase));
            return true;
        }

        bool Prompt(PromptArguments args)
        {
            Heading(args.Title, args.Message);
            if (!string.IsNullOrEmpty(args.InitialValue))
                _out.WriteLine($"now: {args.InitialValue}");
            _out.WriteLine($"(type the text and Enter: {args.Accept}; an empty line: {args.Cancel})");
            var answer = Read();
            if (answer == null)
                return false;
            // An empty line cancels and gives null, so an empty text can't be accepted. In
            // Xamarin.Forms, accepting with an empty box gives an empty string.
            args.SetResult(answer.Length == 0 ? null : answer);
            return true;
        }

        bool ActionSheet(ActionSheetArguments args)
        {
            var buttons = new[] { args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
            string choice = args.Cancel;
            Heading(args.Title, null);
            Choose(null, buttons, index => choice = buttons[index]);
            args.SetResult(choice);
            return !_ended;
        }

        void Heading(string title, string message)
        {
            if (_printed != _shown)
                Print();
            _out.WriteLine($"--- {title} ---");
            if (!string.IsNullOrEmpty(message))
                _out.WriteLine(message);
        }

        /// <summary>
        /// Offers numbered choices and runs the chosen one; any other answer chooses none.
        /// </summary>
        void Choose(string title, IList<string> choices, Action<int> chosen)
        {
            if (title != null)
                _out.WriteLine($"--- {title} ---");
            for (int i = 0; i < choices.Count; i++)
                _out.WriteLine($"  {i + 1}) {choices[i]}");
            _out.WriteLine("(a number, or Enter for none)");
            var answer = Read();
            _ended = answer == null;
            if (int.TryParse(answer, out var n) && n >= 1 && n <= choices.Count)
                chosen(n - 1);
        }

        string Read()
        {
            var line = _in.ReadLine();
            if (line != null && Console.IsInputRedirected)
                _out.WriteLine($"> {line}");
            return line;
        }

        void Add(string text, bool enabled, Action<string> act, Action hold = null)
        {
            _targets.Add(new Target { Enabled = enabled, Act = act, Hold = hold });
            _out.WriteLine($"[{_targets.Count}] {text}{(enabled ? string.Empty : " (off)")}");
        }

        /// <summary>
        /// Gives the element's platform effects their Android views, as a renderer would.
        /// </summary>
        void AttachEffects(Element element)
        {
            if (element.Effects.Count == 0 || element.EffectControlProvider != null)
                return;
            // Effects get a bare ViewGroup and a plain View, or a FormsEditText for Entry and
            // Editor, instead of a renderer's real controls. An effect that reads or changes
            // native properties therefore acts on views that are never drawn.
            var control = element is Entry || element is Editor ? new FormsEditText(_context) : new AView(_context);
            element.EffectControlProvider = new EffectControls(new global::Android.Views.ViewGroup(_context), control);
        }

        /// <summary>
        /// The command of a LongPressedEffect attached to the element or one it holds.
        /// </summary>
        static Action LongPress(Element element)
        {
            if (element == null)
                return null;
            s_longPressProperties = s_longPressProperties ?? AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException) { return Type.EmptyTypes; } })
                .Where(t => t.Name == "LongPressedEffect")
                .Select(t => (Command: t.GetField("CommandProperty")?.GetValue(null) as BindableProperty, Parameter: t.GetField("CommandParameterProperty")?.GetValue(null) as BindableProperty))
                .Where(p => p.Command != null)
                .ToList();
            foreach (var e in new[] { element }.Concat(element.Descendants()))
                foreach (var (command, parameter) in s_longPressProperties)
                    if (e.GetValue(command) is ICommand action)
                        return () => action.Execute(parameter == null ? null : e.GetValue(parameter));
            return null;
        }

        static IEnumerable<Element> Children(Element element)
        {
            if (element is ViewCell cell)
                return new[] { cell.View };
            var children = element.LogicalChildren.AsEnumerable();
            return element is Grid ? children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)) : children;
        }

        /// <summary>
        /// The visible labels, image names and progress inside an element.
        /// </summary>
        static string Text(Element element)
        {
            var parts = new List<string>();
            void Collect(Element e)
            {
                if (e == null || e is VisualElement visual && !visual.IsVisible)
                    return;
                switch (e)
                {
                    case Label label:
                        if (!string.IsNullOrEmpty(LabelText(label)))
                            parts.Add(LabelText(label));
                        return;
                    case Image image:
                        if (image.Source is FileImageSource file)
                            parts.Add(Path.GetFileName(file.File));
                        return;
                    case ProgressBar bar:
                        parts.Add($"progress {bar.Progress * 100:0}%");
                        return;
                    case Button _:
                    case InputView _:
                    case CheckBox _:
                        return;
                }
                foreach (var child in Children(e))
                    Collect(child);
            }
            Collect(element);
            return string.Join(" | ", parts);
        }

        static string LabelText(Label label) => label.FormattedText?.ToString() ?? label.Text;

        static string Caption(string text, ImageSource image) =>
            !string.IsNullOrEmpty(text) ? text : image is FileImageSource file ? file.File : string.Empty;

        class Target
        {
            public bool Enabled;
            public Action<string> Act;
            public Action Hold;
        }

        class EffectControls : IEffectControlProvider
        {
            readonly global::Android.Views.ViewGroup _container;
            readonly AView _control;

            public EffectControls(global::Android.Views.ViewGroup container, AView control)
            {
                _container = container;
                _control = control;
            }

            public void RegisterEffect(Effect effect)
            {
                if (effect is PlatformEffect platformEffect)
                {
                    platformEffect.SetContainer(_container);
                    platformEffect.SetControl(_control);
                }
            }
        }
    }
}
