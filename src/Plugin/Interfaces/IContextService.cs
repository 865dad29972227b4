/*
 * Exposes the current guest screen context and a stream of its later changes.
 */
namespace Plugin.App.Interfaces
{
    using System;
    using Plugin.App.Models.GuestScreen;

    public interface IContextService
    {
        GuestScreenContext GuestScreenContext { get; }

        IObservable<GuestScreenContext> ContextChanged { get; }
    }
}
