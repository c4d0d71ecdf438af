/*
 * ProductFilter is a named on/off option. ProductEx wraps a Product with its Group, an already
 * loaded bitmap and list-row flags, and Kind marks it as either a product row or a category footer
 * row.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
namespace DeliveryMobile
{
    public class ProductFilter
    { 
        public bool IsChecked { get; set; }
        public string Name { get; set; }

        public ProductFilter(string name)
        { 
            this.Name = name;
        }
    }

    public class ProductEx
    {
        public Product Product { get; set; }
        public Group Group { get; set; }
        /// <summary>
        /// True only when the product lists at least one image, whether or not a bitmap has been
        /// loaded into Picture.
        /// </summary>
        public bool IsExistPicture
        {
            get
            {
                if (Product != null && Product.Images != null && Product.Images.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }
        public Android.Graphics.Bitmap Picture { get; set; }
        public bool IsFirstInGroup { get; set; }
        public ItemType Kind { get; set; }

        public enum ItemType
        {
            Product,
            FooterByCategory
        }

        public ProductEx(Product product, Android.Graphics.Bitmap picture)
        {
            this.Product = product;
            this.Picture = picture;
        }
    }
}
