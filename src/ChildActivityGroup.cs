using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace DeliveryMobile
{
    /// <summary>
    /// A tab that hosts its screens as children, one on display at a time, as GroupListActivityGroup
    /// does: RootActivity is started first and is never closed; back closes the top child.
    /// </summary>
    [Obsolete]
    public abstract class ChildActivityGroup : ActivityGroup
    {
        protected abstract Type RootActivity { get; }

        /// <summary>
        /// Ids of the started children in start order; the last one is on display, index 0 is
        /// RootActivity and is never closed.
        /// </summary>
        private List<string> idList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            idList = new List<string>();

            StartChildActivity(RootActivity.Name, new Intent(this, RootActivity));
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
        /// Closes every child above RootActivity and shows it again.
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
        /// Closes the top child; on RootActivity, back goes to the enclosing TabHostForm.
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
