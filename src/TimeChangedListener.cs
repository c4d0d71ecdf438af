/*
 * Adapts Android's TimePicker time-change callback into a .NET event, forwarding the picker and
 * its two integer arguments unchanged to any TimeChanged subscribers.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace DeliveryMobile
{
	public class TimeChangedListener : Java.Lang.Object, TimePicker.IOnTimeChangedListener
	{
		public delegate void eTimeChanged(TimePicker arg1, int arg2, int arg3);
		public event eTimeChanged TimeChanged;

		public void OnTimeChanged(TimePicker arg1, int arg2, int arg3)
		{
			TimeChanged?.Invoke(arg1, arg2, arg3);
		}

	}
}
