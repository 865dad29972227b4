/*
 * Opens the guest screen window and returns the view model that drives it.
 */
namespace Plugin.App.Interfaces
{
    using Plugin.App.Wpf.ViewModels;

    public interface IViewService
    {
        GuestScreenViewModel ShowGuestScreen();
    }
}
