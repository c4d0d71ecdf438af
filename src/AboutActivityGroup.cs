using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace DeliveryMobile
{
    /// <summary>
    /// The about tab: AboutForm is its root child, the points on the map (TerminalListForm) open
    /// above it.
    /// </summary>
    [Obsolete]
    [Activity(Label = "Контакты", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class AboutActivityGroup : ActivityGroup
    {
        /// <summary>
        /// Ids of the started children in start order; the last one is on display, index 0 is
        /// AboutForm and is never closed.
        /// </summary>
        private List<string> idList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            idList = new List<string>();

            StartChildActivity(typeof(AboutForm).Name, new Intent(this, typeof(AboutForm)));
        }

        public void StartChildActivity(string id, Intent intent)
        {
            // The screen already on top is reused (SingleTop); any other one is built anew.
            bool isAlreadyStarted = idList.Count > 0 && idList[idList.Count - 1] == id;
            intent.AddFlags(isAlreadyStarted ? ActivityFlags.SingleTop : ActivityFlags.ClearTop);

            Window window = LocalActivityManager.StartActivity(id, intent);
            if (window == null) return;

            if (!isAlreadyStarted)
            {
                idList.Add(id);
            }
            SetContentView(window.DecorView);
        }

        /// <summary>
        /// Closes every child above AboutForm and shows it again.
        /// </summary>
        public void FinishChildActivity()
        {
            if ((idList?.Count ?? 0) <= 1) return;

            while (idList.Count > 1)
            {
                LocalActivityManager.DestroyActivity(idList[idList.Count - 1], true);
                idList.RemoveAt(idList.Count - 1);
            }
            ShowTopChild();
        }

        // The surviving screen comes back with SingleTop, so its state is kept.
        private void ShowTopChild()
        {
            string id = idList[idList.Count - 1];
            Intent intent = LocalActivityManager.GetActivity(id)?.Intent;
            if (intent == null) return;

            Window window = LocalActivityManager.StartActivity(id, intent.AddFlags(ActivityFlags.SingleTop));
            if (window != null)
            {
                SetContentView(window.DecorView);
            }
        }

        /// <summary>
        /// Closes the top child; on AboutForm, back goes to the enclosing TabHostForm.
        /// </summary>
        public override void OnBackPressed()
        {
            if ((idList?.Count ?? 0) > 1)
            {
                LocalActivityManager.DestroyActivity(idList[idList.Count - 1], true);
                idList.RemoveAt(idList.Count - 1);
                ShowTopChild();
            }
            else
            {
                (Parent as TabHostForm)?.OnBackPressed();
            }
        }

        /// <summary>
        /// A child that finishes itself closes only itself, not the whole tab.
        /// </summary>
        public override void FinishFromChild(Activity child)
        {
            OnBackPressed();
        }
    }
}
