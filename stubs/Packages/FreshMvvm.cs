// Stand-in for the FreshMvvm package (not served by NuGet): page models paired with pages by a
// mapper, an IOC container with constructor injection, navigation containers and core methods.
// Only the members that ZenraTro calls, written from those callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshPageModelMapper
    {
        string GetPageTypeName(Type pageModelType);
    }

    public class FreshPageModelMapper : IFreshPageModelMapper
    {
        public string GetPageTypeName(Type pageModelType)
        {
            return pageModelType.AssemblyQualifiedName.Replace("PageModel", "Page").Replace("ViewModel", "Page");
        }
    }

    public abstract class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler PageWasPopped;

        public Page CurrentPage { get; internal set; }

        public FreshBasePageModel PreviousPageModel { get; internal set; }

        public PageModelCoreMethods CoreMethods { get; internal set; }

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WireEvents(Page page)
        {
            page.Appearing += ViewIsAppearing;
            page.Disappearing += ViewIsDisappearing;
        }

        internal void RaisePageWasPopped()
        {
            PageWasPopped?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class FreshPageModelResolver
    {
        public static IFreshPageModelMapper PageModelMapper { get; set; } = new FreshPageModelMapper();

        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
        {
            return ResolvePageModel(initData, FreshIOC.Container.Resolve<T>());
        }

        public static Page ResolvePageModel(object initData, FreshBasePageModel pageModel)
        {
            var name = PageModelMapper.GetPageTypeName(pageModel.GetType());
            var pageType = Type.GetType(name) ?? throw new Exception(name + " not found");
            var page = (Page)Activator.CreateInstance(pageType);
            pageModel.WireEvents(page);
            pageModel.CurrentPage = page;
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }
    }

    /// <summary>
    /// A NavigationPage registered in the container under its name, so SwitchOutRootNavigation
    /// can make it the MainPage.
    /// </summary>
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page, string navigationServiceName) : base(page)
        {
            NavigationServiceName = navigationServiceName;
            FreshIOC.Container.Register(this, navigationServiceName);
            Popped += (sender, e) => (e.Page.BindingContext as FreshBasePageModel)?.RaisePageWasPopped();
        }

        public string NavigationServiceName { get; }
    }

    public class PageModelCoreMethods
    {
        readonly Page _currentPage;
        readonly FreshBasePageModel _currentPageModel;

        public PageModelCoreMethods(Page currentPage, FreshBasePageModel pageModel)
        {
            _currentPage = currentPage;
            _currentPageModel = pageModel;
        }

        public async Task PushPageModel<T>(object data = null, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var pageModel = FreshIOC.Container.Resolve<T>();
            pageModel.PreviousPageModel = _currentPageModel;
            var page = FreshPageModelResolver.ResolvePageModel(data, pageModel);
            if (modal)
                await _currentPage.Navigation.PushModalAsync(page, animate);
            else
                await _currentPage.Navigation.PushAsync(page, animate);
        }

        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            if (modal)
                await _currentPage.Navigation.PopModalAsync(animate);
            else
                await _currentPage.Navigation.PopAsync(animate);
        }

        /// <summary>
        /// Pops this page, then hands the data to the page model that pushed it.
        /// </summary>
        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            await PopPageModel(modal, animate);
            if (data != null)
                _currentPageModel.PreviousPageModel?.ReverseInit(data);
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            Application.Current.MainPage = FreshIOC.Container.Resolve<FreshNavigationContainer>(navigationServiceName);
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return _currentPage.DisplayAlert(title, message, cancel);
        }
    }

    public static class FreshIOC
    {
        public static FreshContainer Container { get; } = new FreshContainer();
    }

    /// <summary>
    /// Instances, interfaces mapped to one shared instance of a type, and anything else built by
    /// its widest public constructor with the parameters resolved from the container.
    /// </summary>
    public class FreshContainer
    {
        readonly Dictionary<(Type, string), object> _instances = new Dictionary<(Type, string), object>();
        readonly Dictionary<Type, Type> _types = new Dictionary<Type, Type>();

        public void Register<T>(T instance, string name = "") where T : class
        {
            _instances[(typeof(T), name)] = instance;
        }

        public void Register<TInterface, TImplementation>() where TImplementation : class, TInterface
        {
            _instances.Remove((typeof(TInterface), ""));
            _types[typeof(TInterface)] = typeof(TImplementation);
        }

        public T Resolve<T>(string name = "") where T : class
        {
            return (T)Resolve(typeof(T), name);
        }

        public object Resolve(Type type, string name = "")
        {
            if (_instances.TryGetValue((type, name), out var instance))
                return instance;
            if (_types.TryGetValue(type, out var implementation))
                return _instances[(type, name)] = Build(implementation);
            return Build(type);
        }

        object Build(Type type)
        {
            // Takes the widest constructor whether or not its parameters can be resolved, while
            // TinyIoC, which FreshMvvm uses, picks the widest one it can satisfy. An unregistered
            // interface has no constructors, so First throws InvalidOperationException here rather
            // than a TinyIoC resolution exception.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }
    }

    public class FreshAwaitCommand : ICommand
    {
        readonly Action<object, TaskCompletionSource<bool>> _execute;
        readonly Func<object, bool> _canExecute;

        public FreshAwaitCommand(Action<object, TaskCompletionSource<bool>> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;

        public async void Execute(object parameter)
        {
            var tcs = new TaskCompletionSource<bool>();
            _execute(parameter, tcs);
            await tcs.Task;
        }

        public void ChangeCanExecute() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public static class PropertyChangedExtensions
    {
        /// <summary>
        /// Calls the action with the property's name whenever one of the given properties changes.
        /// </summary>
        public static void WhenAny<T, TProperty>(this T source, Action<string> action, params Expression<Func<T, TProperty>>[] properties)
            where T : INotifyPropertyChanged
        {
            var names = properties.Select(p => ((MemberExpression)p.Body).Member.Name).ToList();
            source.PropertyChanged += (sender, e) =>
            {
                if (names.Contains(e.PropertyName))
                    action(e.PropertyName);
            };
        }
    }
}
