/*
 * Code-behind for a Xamarin.Forms page whose content comes from its XAML.
 */
using ZenraTro.Models;

using FreshMvvm;

using Xamarin.Forms;

namespace ZenraTro.Pages
{
	public partial class HomePage : ContentPage
	{
		public HomePage()
		{
			// Creates the controls declared in the paired XAML markup.
			InitializeComponent();
		}
	}
}
