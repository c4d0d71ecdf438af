/*
 * Walks one product from the menu into the basket: open the first card, take its first product,
 * press plus once and add it. The count starts at 1, so one plus gives 2 at 450 each. The form
 * therefore shows 900 ₽, and both the basket tab and the stored line show 2.
 */
using System.Linq;
using Xunit;

namespace DeliveryMobile.Tests
{
    public class MenuTests : AppTest
    {
        [Fact]
        public void ProductGoesFromTheMenuIntoTheBasket()
        {
            Phone.TapRow("tabs", 1);
            Assert.Contains("ПИЦЦА", Screen);
            Phone.Tap("vCard");
            Assert.Contains("Маргарита", Screen);
            Phone.TapRow("lvProductList", 0);
            Phone.Tap("productform_btnPlus");
            Assert.Contains("productform_lblSum \"900 ₽\"", Screen);
            Phone.Tap("productform_btnToBasket");
            Assert.Contains("Маргарита в корзине", Screen);

            Phone.TapRow("tabs", 3);
            var screen = Screen;
            Assert.Contains("[3]* Корзина | 2", screen);
            Assert.Contains("Маргарита | 25 см | 900 ₽", screen);
            var line = DatabaseHelper.GetBasketList().Single();
            Assert.Equal(2, line.Count);
        }
    }
}
