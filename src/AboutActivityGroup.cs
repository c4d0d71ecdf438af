using System;
using Android.App;

namespace DeliveryMobile
{
    /// <summary>
    /// The about tab: AboutForm is its root child, the points on the map (TerminalListForm) open
    /// above it.
    /// </summary>
    [Obsolete]
    [Activity(Label = "Контакты", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AboutActivityGroup : ChildActivityGroup
    {
        protected override Type RootActivity => typeof(AboutForm);
    }
}
