/*
 * Holds one flattened row for a product modifier or its group header, for display and selection.
 * Type holds one of the ModifierType numbers (Count 1, Radio 2, Check 3, Switcher 4), and GroupId
 * links rows of one group. All members are plain properties.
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
    public static class ModifierType
    {
        public static int Count = 1;
        public static int Radio = 2;
        public static int Check = 3;
        public static int Switcher = 4;
    }

    public class ModifierEx
    {
        public string GroupName { get; set; }
        public bool IsFirstInGroup { get; set; }

        public string Name { get; set; }
        public decimal Count { get; set; }

        public int MaxAmount { get; set; }
        public int MinAmount { get; set; }
        public Product Modifier { get; set; }

        public int Type { get; set; }
        public bool Required { get; set; }

        public bool IsGroup { get; set; }

        public Guid GroupId { get; set; }

        public bool IsChecked { get; set; }
    }
}
