using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;

namespace DeliveryMobile
{
    /// <summary>
    /// The local store. The data downloaded from the server, the basket, the order history, the
    /// address book and the last loyalty calculation live in a SQLite file under FilesDir; the
    /// downloaded images are files in FilesDir/images. Each list is a table: one row per item
    /// with its position (Ord), its id, the columns filtered on and the item's JSON. Saving a list
    /// replaces the whole table. A list never saved reads as an empty list, a single object as
    /// null. Sync methods are called on the UI thread, async ones run on the thread pool; one lock
    /// keeps them apart.
    /// </summary>
    public static class DatabaseHelper
    {
        #region База данных

        private const string DbFileName = "DeliveryMobile.db3";
        private const string StickerKey = "stickerList";

        private static readonly object sync = new object();
        private static SQLiteConnection connection;

        // Table name -> its key columns (the first is the item's id), in the order Save gets them.
        private static readonly Dictionary<string, string> tableList = new Dictionary<string, string>
        {
            ["City"] = "Id, Region",
            ["Street"] = "Id, CityId",
            ["Department"] = "Id",
            ["MenuGroup"] = "Id, ParentGroup",
            ["Product"] = "Id, GroupId, Code",
            ["Terminal"] = "Id, Region, DepartmentId",
            ["MarketingAction"] = "Id, Region, DepartmentId",
            ["Organization"] = "Id",
            ["PaymentType"] = "Id",
            ["DeliveryInterval"] = "Id",
            ["StopList"] = "Id, TerminalId",
            ["Basket"] = "Id",
            ["History"] = "Id",
            ["Address"] = "Id",
            ["OrderLoyality"] = "Id",
        };

        // A History getter that cannot be read yet (DateSort of an entry without request or
        // date) is left out of the JSON instead of failing the save.
        private static readonly JsonSerializerSettings historySettings = new JsonSerializerSettings
        {
            Error = (sender, e) => e.ErrorContext.Handled = true
        };

        private static string FilesDir => Application.Context.FilesDir.AbsolutePath;

        private static SQLiteConnection Connection
        {
            get
            {
                // Reopened when the device's data folder changed or the file was removed.
                string path = Path.Combine(FilesDir, DbFileName);
                if (connection == null || connection.DatabasePath != path || !File.Exists(path))
                {
                    connection?.Close();
                    connection = new SQLiteConnection(path);
                    foreach (var table in tableList)
                    {
                        connection.Execute($"CREATE TABLE IF NOT EXISTS {table.Key} (Ord INTEGER, {table.Value}, Json TEXT)");
                    }
                }
                return connection;
            }
        }

        /// <summary>
        /// Replaces the rows of a table with the list: Ord, keys(item) for the key columns, and
        /// the item's JSON. A null list empties the table. False only when the write failed.
        /// </summary>
        private static bool Save<T>(string table, IEnumerable<T> list, Func<T, object[]> keys, JsonSerializerSettings settings = null)
        {
            try
            {
                lock (sync)
                {
                    var db = Connection;
                    string placeholders = string.Concat(Enumerable.Repeat(", ?", tableList[table].Split(',').Length + 1));
                    string sql = $"INSERT INTO {table} (Ord, {tableList[table]}, Json) VALUES (?{placeholders})";
                    db.RunInTransaction(() =>
                    {
                        db.Execute($"DELETE FROM {table}");
                        int ord = 0;
                        foreach (var item in list ?? Enumerable.Empty<T>())
                        {
                            var values = new List<object> { ord++ };
                            values.AddRange(keys(item));
                            values.Add(JsonConvert.SerializeObject(item, settings));
                            db.Execute(sql, values.ToArray());
                        }
                    });
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The items of a table in their saved order; where is an SQL condition whose values are
        /// given in args.
        /// </summary>
        private static List<T> Load<T>(string table, string where = "", params object[] args)
        {
            List<string> jsonList;
            lock (sync)
            {
                jsonList = Connection.QueryScalars<string>($"SELECT Json FROM {table} {where} ORDER BY Ord", args);
            }
            return jsonList.Select(json => JsonConvert.DeserializeObject<T>(json)).ToList();
        }

        private static void Delete(string table)
        {
            lock (sync)
            {
                Connection.Execute($"DELETE FROM {table}");
            }
        }

        // Filter of GetTerminalList and GetActionListAsync: ?1 = region, ?2 = departmentId,
        // ?3 = Guid.Empty. An empty argument does not filter; an item with an empty region or
        // department matches every region or department.
        private const string RegionWhere = "WHERE (?1 = '' OR Region IN ('', ?1)) AND (?2 = ?3 OR DepartmentId IN (?3, ?2))";

        #endregion

        #region Справочники

        /// <summary>
        /// Cities of the region; all cities when region is null or empty.
        /// </summary>
        public static List<City> GetCityList(string region = null)
        {
            return Load<City>("City", "WHERE ?1 = '' OR Region = ?1", region ?? string.Empty);
        }

        public static Task<List<City>> GetCityListAsync(string region = null)
        {
            return Task.Run(() => GetCityList(region));
        }

        public static bool SaveCityList(List<City> cityList)
        {
            return Save("City", cityList, x => new object[] { x.Id, x.Region ?? string.Empty });
        }

        public static Task<List<Street>> GetStreetListByCityAsync(Guid cityId)
        {
            return Task.Run(() => Load<Street>("Street", "WHERE CityId = ?", cityId));
        }

        /// <summary>
        /// The streets of every city in one table; each street gets the CityId of its CityStreet.
        /// </summary>
        public static bool SaveStreetList(List<CityStreet> streetList)
        {
            var list = (streetList ?? new List<CityStreet>()).SelectMany(c => (c.StreetList ?? new List<Street>()).Select(s =>
            {
                s.CityId = c.CityId;
                return s;
            }));
            return Save("Street", list, s => new object[] { s.Id, s.CityId });
        }

        /// <summary>
        /// Terminals of the region and department (see RegionWhere); all terminals when called
        /// without arguments.
        /// </summary>
        public static List<DeliveryTerminal> GetTerminalList(string region = null, Guid departmentId = default)
        {
            return Load<DeliveryTerminal>("Terminal", RegionWhere, region ?? string.Empty, departmentId, Guid.Empty);
        }

        public static Task<List<DeliveryTerminal>> GetTerminalListAsync(string region = null, Guid departmentId = default)
        {
            return Task.Run(() => GetTerminalList(region, departmentId));
        }

        public static bool SaveTerminalList(List<DeliveryTerminal> terminalList)
        {
            return Save("Terminal", terminalList, x => new object[] { x.Id, x.Region ?? string.Empty, x.DepartmentId });
        }

        public static List<MarketingAction> GetActionList()
        {
            return Load<MarketingAction>("MarketingAction");
        }

        /// <summary>
        /// Promotions of the region and department, filtered like the terminals.
        /// </summary>
        public static Task<List<MarketingAction>> GetActionListAsync(string region, Guid departmentId)
        {
            return Task.Run(() => Load<MarketingAction>("MarketingAction", RegionWhere, region ?? string.Empty, departmentId, Guid.Empty));
        }

        public static bool SaveActionList(List<MarketingAction> actionList)
        {
            return Save("MarketingAction", actionList, x => new object[] { x.Id, x.Region ?? string.Empty, x.DepartmentId });
        }

        public static OrganizationInfo GetOrganization()
        {
            return Load<OrganizationInfo>("Organization").FirstOrDefault();
        }

        public static bool SaveOrganization(OrganizationInfo organization)
        {
            return Save("Organization", organization == null ? null : new[] { organization }, x => new object[] { x.Id });
        }

        public static List<PaymentType> GetPaymentTypeList()
        {
            return Load<PaymentType>("PaymentType");
        }

        public static bool SavePaymentTypeList(List<PaymentType> paymentTypeList)
        {
            return Save("PaymentType", paymentTypeList, x => new object[] { x.Code });
        }

        public static Task<List<DeliveryInterval>> GetDeliveryIntervalListAsync()
        {
            return Task.Run(() => Load<DeliveryInterval>("DeliveryInterval"));
        }

        public static bool SaveDeliveryIntervalList(List<DeliveryInterval> list)
        {
            return Save("DeliveryInterval", list, x => new object[] { x.Id });
        }

        /// <summary>
        /// Stop-list rows of the given terminals (none for a null or empty list).
        /// </summary>
        public static List<StopListItem> GetStopListByTerminal(List<Guid> terminalIdList)
        {
            if (terminalIdList == null || terminalIdList.Count == 0)
                return new List<StopListItem>();

            string placeholders = string.Join(", ", terminalIdList.Select(x => "?"));
            return Load<StopListItem>("StopList", $"WHERE TerminalId IN ({placeholders})", terminalIdList.Cast<object>().ToArray());
        }

        public static bool SaveStopList(List<StopListItem> stopList)
        {
            return Save("StopList", stopList, x => new object[] { x.ProductId, x.TerminalId });
        }

        #endregion

        #region Меню

        public static List<Group> GetDepartmentList()
        {
            return Load<Group>("Department");
        }

        public static List<Group> GetGroupList()
        {
            return Load<Group>("MenuGroup");
        }

        public static Task<bool> SaveDepartmentListAsync(List<Group> list)
        {
            return Task.Run(() => Save("Department", list, x => new object[] { x.Id }));
        }

        public static Task<bool> SaveGroupListAsync(List<Group> list)
        {
            return Task.Run(() => Save("MenuGroup", list, x => new object[] { x.Id, x.ParentGroup }));
        }

        public static Task<bool> SaveProductAsync(List<Product> list)
        {
            return Task.Run(() => Save("Product", list, x => new object[] { x.Id, x.GroupId, x.Code }));
        }

        /// <summary>
        /// The product (or modifier) with this id; null if there is none.
        /// </summary>
        public static Product GetProduct(Guid id)
        {
            return Load<Product>("Product", "WHERE Id = ?", id).FirstOrDefault();
        }

        /// <summary>
        /// The product with this code; null if there is none.
        /// </summary>
        public static Task<Product> GetProductAsync(string code)
        {
            return Task.Run(() => Load<Product>("Product", "WHERE Code = ?", code).FirstOrDefault());
        }

        /// <summary>
        /// The product with this id and its group, for the product card; null if there is none.
        /// The product is found by id; key is the product's own Key.
        /// </summary>
        public static ProductEx GetProductEx(string key, Guid id)
        {
            var product = GetProduct(id);
            if (product == null)
                return null;

            return new ProductEx(product, null) { Group = product.GroupId == null ? null : Load<Group>("MenuGroup", "WHERE Id = ?", product.GroupId).FirstOrDefault() };
        }

        public static List<Product> GetProductListByGroup(Guid groupId)
        {
            return Load<Product>("Product", "WHERE GroupId = ?", groupId);
        }

        /// <summary>
        /// Products of the active department (AppSettings.DepartmentIdActive, see
        /// GetProductExListByDepartment). With defaultIgnoreStopList false, a product is left out
        /// when it is in the stop list (balance 0 or less) at every active terminal.
        /// </summary>
        public static Task<List<Product>> GetProductListByDepatmentAsync(bool defaultIgnoreStopList = true)
        {
            return Task.Run(() =>
            {
                var productList = GetProductExListByDepartment(AppSettings.DepartmentIdActive).Select(x => x.Product).ToList();
                var terminalIdList = AppSettings.TerminalIdActiveList;
                if (defaultIgnoreStopList || terminalIdList == null || terminalIdList.Count == 0)
                    return productList;

                var stopList = GetStopListByTerminal(terminalIdList).Where(s => s.Balance <= 0).Select(s => s.ProductId).ToList();
                return productList.Where(p => stopList.Count(s => s == p.Id) < terminalIdList.Count).ToList();
            });
        }

        /// <summary>
        /// Products of the department for the search list (see GetProductExListByDepartment). The
        /// region and order type only choose the active terminals (AppSettings.TerminalIdActiveList),
        /// which the caller applies itself; products carry neither.
        /// </summary>
        public static Task<List<ProductEx>> GetProductExListByDepatmentAsync(string region, Guid departmentId, OrderTypeEnum orderType)
        {
            return Task.Run(() => GetProductExListByDepartment(departmentId));
        }

        /// <summary>
        /// Products of the groups under the department (a group's ParentGroup is the department
        /// or another such group; Guid.Empty = every group), group by group in the groups' Order,
        /// each with its Group and, if it has none, ParentGroupName = the group's name.
        /// </summary>
        private static List<ProductEx> GetProductExListByDepartment(Guid departmentId)
        {
            var groupList = GetGroupList().OrderBy(g => g.Order).ToList();
            // The department's id, then its groups, then their subgroups, until nothing is added.
            var parentIdList = new HashSet<Guid> { departmentId };
            int count;
            do
            {
                count = parentIdList.Count;
                groupList.Where(g => parentIdList.Contains(g.ParentGroup)).ToList().ForEach(g => parentIdList.Add(g.Id));
            }
            while (parentIdList.Count != count);

            var productExList = new List<ProductEx>();
            foreach (var group in groupList.Where(g => departmentId == Guid.Empty || parentIdList.Contains(g.ParentGroup)))
            {
                foreach (var product in GetProductListByGroup(group.Id))
                {
                    product.ParentGroupName = product.ParentGroupName ?? group.Name;
                    productExList.Add(new ProductEx(product, null) { Group = group });
                }
            }
            return productExList;
        }

        // One entry of a product's "modifierList" (in its JSON): the modifier product and how it
        // is chosen. Type is a ModifierType value; groupId is set for a group modifier.
        private class ModifierLink
        {
            [JsonProperty("modifierId")] public Guid ModifierId;
            [JsonProperty("groupId")] public Guid? GroupId;
            [JsonProperty("groupName")] public string GroupName;
            [JsonProperty("type")] public int Type;
            [JsonProperty("minAmount")] public int MinAmount;
            [JsonProperty("maxAmount")] public int MaxAmount;
            [JsonProperty("defaultAmount")] public decimal DefaultAmount;
            [JsonProperty("required")] public bool Required;
        }

        /// <summary>
        /// The product's modifiers in the order of its "modifierList", each with its stored
        /// modifier product (entries whose product is missing are skipped). Count is the default
        /// amount and IsChecked is true when it is above 0; a group modifier has IsGroup, its
        /// GroupId (also put in Modifier.GroupId) and GroupName; IsFirstInGroup marks where the
        /// group changes. Empty when the product has none.
        /// </summary>
        public static List<ModifierEx> GetModifierExList(Guid productId)
        {
            var productJson = Load<JObject>("Product", "WHERE Id = ?", productId).FirstOrDefault();
            var linkList = productJson?["modifierList"]?.ToObject<List<ModifierLink>>() ?? new List<ModifierLink>();

            var modifierExList = new List<ModifierEx>();
            foreach (var link in linkList)
            {
                var modifier = GetProduct(link.ModifierId);
                if (modifier == null)
                    continue;

                Guid groupId = link.GroupId ?? Guid.Empty;
                if (link.GroupId != null)
                    modifier.GroupId = link.GroupId;

                modifierExList.Add(new ModifierEx
                {
                    Modifier = modifier,
                    Name = modifier.Name,
                    IsGroup = link.GroupId != null,
                    GroupId = groupId,
                    GroupName = link.GroupName,
                    IsFirstInGroup = modifierExList.Count == 0 || modifierExList[modifierExList.Count - 1].GroupId != groupId,
                    Type = link.Type,
                    MinAmount = link.MinAmount,
                    MaxAmount = link.MaxAmount,
                    Required = link.Required,
                    Count = link.DefaultAmount,
                    IsChecked = link.DefaultAmount > 0
                });
            }
            return modifierExList;
        }

        public static Task<List<ModifierEx>> GetModifierExListAsync(Guid productId)
        {
            return Task.Run(() => GetModifierExList(productId));
        }

        #endregion

        #region Корзина

        // Product.ModifierExList is not part of a product's JSON, but a basket line keeps the
        // modifiers chosen for it (the basket opens the line's product card with them).
        private class BasketLine
        {
            public Basket Basket;
            public List<ModifierEx> ModifierExList;
        }

        /// <summary>
        /// The basket lines in their saved order.
        /// </summary>
        public static List<Basket> GetBasketList()
        {
            return Load<BasketLine>("Basket").Select(line =>
            {
                if (line.Basket.Product != null)
                    line.Basket.Product.ModifierExList = line.ModifierExList;
                return line.Basket;
            }).ToList();
        }

        public static Task<List<Basket>> GetBasketListAsync()
        {
            return Task.Run(() => GetBasketList());
        }

        /// <summary>
        /// Replaces the basket. With onlyProducts (the default) only the product lines are kept:
        /// the basket screen saves its own list, which also holds footer, hint, free-product and
        /// upsale rows. False only when the write failed.
        /// </summary>
        public static bool SaveBasket(List<Basket> basketList, bool onlyProducts = true)
        {
            var lineList = (basketList ?? new List<Basket>()).Where(b => !onlyProducts || b.ItemType == BasketItemType.Product)
                .Select(b => new BasketLine { Basket = b, ModifierExList = b.Product?.ModifierExList });
            return Save("Basket", lineList, x => new object[] { x.Basket.Id });
        }

        public static void ClearBasket()
        {
            Delete("Basket");
        }

        /// <summary>
        /// Number of items in the basket: the sum of the product lines' Count.
        /// </summary>
        public static int GetBasketCount()
        {
            return GetBasketList().Where(b => b.ItemType == BasketItemType.Product).Sum(b => b.Count);
        }

        /// <summary>
        /// Sum of the product lines' Sum.
        /// </summary>
        public static decimal GetBasketSum()
        {
            return GetBasketList().Where(b => b.ItemType == BasketItemType.Product).Sum(b => b.Sum);
        }

        /// <summary>
        /// The last loyalty calculation; null if none was saved.
        /// </summary>
        public static OrderLoyality GetOrderLoyality()
        {
            return Load<OrderLoyality>("OrderLoyality").FirstOrDefault();
        }

        public static void SaveOrderLoyality(OrderRequest request, ApiDeliveryWorker.CheckinAndCheckCreateOrderResult response)
        {
            Save("OrderLoyality", new[] { new OrderLoyality { Request = request, Response = response } }, x => new object[] { null });
        }

        #endregion

        #region Адреса и история

        /// <summary>
        /// The address with this LocalId; null if there is none.
        /// </summary>
        public static Address GetAddress(Guid localId)
        {
            return Load<Address>("Address", "WHERE Id = ?", localId).FirstOrDefault();
        }

        public static List<Address> GetAddressList()
        {
            return Load<Address>("Address");
        }

        public static Task<List<Address>> GetAddressListAsync()
        {
            return Task.Run(() => GetAddressList());
        }

        public static void SaveAddressList(List<Address> addressList)
        {
            Save("Address", addressList, x => new object[] { x.LocalId });
        }

        public static void DeleteAddressList()
        {
            Delete("Address");
        }

        public static List<History> GetHistoryList()
        {
            return Load<History>("History");
        }

        /// <summary>
        /// The order with this id (History.OrderId); null if there is none.
        /// </summary>
        public static Task<History> GetHistoryAsync(Guid orderId)
        {
            return Task.Run(() => GetHistoryList().Find(x => x.OrderId == orderId));
        }

        public static void SaveHistoryList(List<History> historyList)
        {
            Save("History", historyList, x => new object[] { x.LocalId }, historySettings);
        }

        public static void DeleteHistory()
        {
            Delete("History");
        }

        #endregion

        #region Изображения

        // An image is the file FilesDir/images/<key>_<imageId>: key is the owner's id (product,
        // group, department, promotion, organisation) or a name ("stickerList", "splashScreen",
        // "payment*PromoImageUrl"). A new imageId gives a new file, so CheckPhoto(key, imageId)
        // is false for a replaced image. The file is kept as downloaded; size is the width the
        // callers show it at.

        private static string PhotoDir => Path.Combine(FilesDir, "images");

        /// <summary>
        /// Stores a downloaded image. flag is true for logos, departments, groups, small banners,
        /// the splash screen and the payment banners, false for products, full banners and
        /// stickers; extraSize is the sticker size. Both are kept for the callers only.
        /// </summary>
        public static void AddImage(string key, Guid imageId, string url, string uploadDate, byte[] image, int size, bool flag, int extraSize = 0)
        {
            Directory.CreateDirectory(PhotoDir);
            File.WriteAllBytes(GetPhotoFileName(key, imageId), image);
        }

        public static string GetPhotoFileName(string key, Guid imageId, int size = 0)
        {
            return GetPhotoFileName(key, imageId.ToString(), size);
        }

        public static string GetPhotoFileName(Guid id, Guid imageId, int size = 0)
        {
            return GetPhotoFileName(id.ToString(), imageId.ToString(), size);
        }

        public static string GetPhotoFileName(string key, string imageId, int size = 0)
        {
            return Path.Combine(PhotoDir, $"{key}_{imageId}");
        }

        public static bool CheckPhoto(string fileName)
        {
            return fileName != null && File.Exists(fileName);
        }

        public static bool CheckPhoto(string key, Guid imageId)
        {
            return CheckPhoto(GetPhotoFileName(key, imageId));
        }

        /// <summary>
        /// The image file decoded; null when there is no such file.
        /// </summary>
        public static Android.Graphics.Bitmap GetPhoto(string fileName, int size)
        {
            return CheckPhoto(fileName) ? Android.Graphics.BitmapFactory.DecodeFile(fileName) : null;
        }

        /// <summary>
        /// Deletes every image stored under the key.
        /// </summary>
        public static void DeletePhoto(string key)
        {
            if (Directory.Exists(PhotoDir))
            {
                foreach (var file in Directory.GetFiles(PhotoDir, key + "_*"))
                    File.Delete(file);
            }
        }

        public static void DeleteAllPhoto()
        {
            if (Directory.Exists(PhotoDir))
                Directory.Delete(PhotoDir, true);
        }

        /// <summary>
        /// Deletes the images of products that are no longer in the list or now have another
        /// image, and the stickers no product of the list uses. An image whose key is another
        /// id is a product's unless that id is a stored department, group, promotion or the
        /// organisation; images under other names are kept.
        /// </summary>
        public static void DeleteOldPhoto(List<Product> productList)
        {
            if (productList == null || !Directory.Exists(PhotoDir))
                return;

            var productImage = new Dictionary<string, string>();
            productList.ForEach(p => productImage[p.Id.ToString()] = p.ImageId.ToString());
            var stickerList = new HashSet<string>(productList.Select(p => p.StickerImageId.ToString()));
            HashSet<string> ownerList;
            lock (sync)
            {
                ownerList = new HashSet<string>(Connection.QueryScalars<string>("SELECT Id FROM Department UNION SELECT Id FROM MenuGroup UNION SELECT Id FROM MarketingAction UNION SELECT Id FROM Organization"));
            }

            foreach (var file in Directory.GetFiles(PhotoDir))
            {
                string name = Path.GetFileName(file);
                int index = name.LastIndexOf('_');
                if (index < 0)
                    continue;

                string key = name.Substring(0, index);
                string imageId = name.Substring(index + 1);
                bool isOld = key == StickerKey ? !stickerList.Contains(imageId)
                    : productImage.TryGetValue(key, out string productImageId) ? productImageId != imageId
                    : Guid.TryParse(key, out _) && !ownerList.Contains(key);
                if (isOld)
                    File.Delete(file);
            }
        }

        #endregion
    }
}
