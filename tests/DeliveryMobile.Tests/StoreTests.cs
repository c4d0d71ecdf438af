using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Xunit;

namespace DeliveryMobile.Tests
{
    /// <summary>The local store as the first start fills it from the server (issue 5).</summary>
    public class StoreTests : AppTest
    {
        static readonly Guid Tverskaya = new Guid("71000000-0000-0000-0000-000000000001");
        static readonly Guid Zelenograd = new Guid("71000000-0000-0000-0000-000000000002");
        static readonly Guid Juice = new Guid("a1000000-0000-0000-0000-000000000005");

        [Fact]
        public async Task FiltersKeepTheRegionDepartmentAndTerminalApart()
        {
            // Two cities and two terminals of one region and one department.
            var menu = AppSettings.DepartmentIdActive;
            Assert.Equal(2, DatabaseHelper.GetCityList("Москва").Count);
            Assert.Empty(DatabaseHelper.GetCityList("Тверь"));
            Assert.Equal(2, DatabaseHelper.GetTerminalList("Москва", menu).Count);
            Assert.Empty(DatabaseHelper.GetTerminalList("Тверь", menu));
            Assert.Empty(DatabaseHelper.GetTerminalList("Москва", Guid.NewGuid()));
            // The promotion has neither region nor department, so it is everyone's.
            Assert.Single(await DatabaseHelper.GetActionListAsync("Тверь", Guid.NewGuid()));

            // Orange juice is stopped at Зеленоград only: it goes when that terminal alone is active.
            Assert.True(AndroidHost.WaitFor(() => DatabaseHelper.GetStopListByTerminal(new List<Guid> { Zelenograd }).Count == 1));
            Assert.Empty(DatabaseHelper.GetStopListByTerminal(new List<Guid> { Tverskaya }));
            Assert.Contains(await DatabaseHelper.GetProductListByDepatmentAsync(false), p => p.Id == Juice);
            AppSettings.TerminalIdActiveList = new List<Guid> { Zelenograd };
            Assert.DoesNotContain(await DatabaseHelper.GetProductListByDepatmentAsync(false), p => p.Id == Juice);
            Assert.Contains(await DatabaseHelper.GetProductListByDepatmentAsync(), p => p.Id == Juice);
            Phone.TapRow("tabs", 1);
            Phone.Tap("vCard", 2);
            Assert.Contains("Кола 0,5 л", Screen);
            Assert.DoesNotContain("Апельсиновый сок", Screen);

            // A department's products are those of its groups and of their subgroups at any depth.
            Guid kitchen = Guid.NewGuid(), bar = Guid.NewGuid(), soups = Guid.NewGuid(), hot = Guid.NewGuid(), red = Guid.NewGuid(), drinks = Guid.NewGuid();
            await DatabaseHelper.SaveDepartmentListAsync(new List<Group> { new Group { Id = kitchen }, new Group { Id = bar } });
            await DatabaseHelper.SaveGroupListAsync(new List<Group> { new Group { Id = soups, ParentGroup = kitchen }, new Group { Id = hot, ParentGroup = soups },
                new Group { Id = red, ParentGroup = hot }, new Group { Id = drinks, ParentGroup = bar } });
            await DatabaseHelper.SaveProductAsync(new List<Product> { new Product { Id = Guid.NewGuid(), GroupId = red, Name = "Борщ" }, new Product { Id = Guid.NewGuid(), GroupId = drinks, Name = "Морс" } });
            await AppSettings.UpdateDepartmentAsync(kitchen);
            Assert.Equal(new[] { "Борщ" }, (await DatabaseHelper.GetProductListByDepatmentAsync()).Select(p => p.Name));
            await AppSettings.UpdateDepartmentAsync(bar);
            Assert.Equal(new[] { "Морс" }, (await DatabaseHelper.GetProductListByDepatmentAsync()).Select(p => p.Name));
        }

        [Fact]
        public void BasketCountAndSumAddUpTheProductLinesOnly()
        {
            foreach (var (card, plus) in new[] { (0, true), (2, false) })   // Маргарита ×2 = 900, Кола = 120
            {
                Phone.TapRow("tabs", 1);
                Phone.Tap("vCard", card);
                Phone.TapRow("lvProductList", 0);
                if (plus) Phone.Tap("productform_btnPlus");
                Phone.Tap("productform_btnToBasket");
            }
            Phone.TapRow("tabs", 3);
            Assert.Contains("Итого к оплате: 1 020 ₽", Screen);
            Assert.Equal(3, DatabaseHelper.GetBasketCount());
            Assert.Equal(1020m, DatabaseHelper.GetBasketSum());

            // A footer row saved with the lines (the product card saves the whole list) adds nothing;
            // the basket's own save keeps the product lines only.
            var list = DatabaseHelper.GetBasketList();
            list.Add(new Basket { ItemType = BasketItemType.Footer, Count = 1, Sum = 1020 });
            Assert.True(DatabaseHelper.SaveBasket(list, false));
            Assert.Equal(3, DatabaseHelper.GetBasketCount());
            Assert.Equal(1020m, DatabaseHelper.GetBasketSum());
            Assert.True(DatabaseHelper.SaveBasket(list));
            Assert.Equal(2, DatabaseHelper.GetBasketList().Count);
        }
    }
}
