using System;
using FreshMvvm;

namespace ZenraTro
{
    public class MyFreshPageModelMapper : IFreshPageModelMapper
    {
        public string GetPageTypeName(Type pageModelType)
        {
            // Turns a page model type name into its page type name. For example
            // "ZenraTro.PageModels.LoginPageModel, ZenraTro" becomes "ZenraTro.Pages.LoginPage,
            // ZenraTro", so each page must sit in a matching namespace with a matching name.
            return pageModelType.AssemblyQualifiedName.Replace (".PageModels.", ".Pages.").Replace (".ViewModels.", ".").Replace ("PageModel", "Page").Replace ("ViewModel", "Page");
        }
    }
}
