/*
 * Pairs an image's id, URL and upload date text with its decoded Android bitmap; all members are
 * plain properties.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;

namespace DeliveryMobile
{
    public class Picture
    {
        public Guid ImageId { get; set; }
        public string ImageUrl { get; set; }
        public string UploadDate { get; set; }
        public Android.Graphics.Bitmap Image { get; set; }
    }
}
