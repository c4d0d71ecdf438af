/*
 * Shows marketing actions as swipeable pager pages, one per action, from a JSON list passed in the
 * intent extra. For each page, InstantiateItem inflates a cell layout and keeps its views in a
 * ViewHolder stored in the view's Tag. UpdateHolder copies those views into the adapter's shared
 * fields, and OnCreateView then fills the fields with the name, price, period, description and
 * links. The fields describe one page at a time, so SetPrimaryItem points them back to the holder
 * of the page being shown, which is the page imgPhoto_Click reads. UpdateImage uses the Tags to
 * find a page by action id and reload its picture.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Net;
using Android.Views;
using Android.Widget;

using Newtonsoft.Json;

using Square.Picasso;

namespace DeliveryMobile
{
  public class ActionForm : Android.Support.V4.View.PagerAdapter
  {
    /// <summary>
    /// Holds one page's action and views, kept in the page view's Tag so SetPrimaryItem and
    /// UpdateImage can find a page by position or by action id.
    /// </summary>
    public class ViewHolder : Java.Lang.Object
    {
      /// <summary>
      /// This is the index in actionList the page was created for, and SetPrimaryItem compares it
      /// with the pager position.
      /// </summary>
      public int Position;
      public MarketingAction action;
      public TextView lblName;
      public TextView lblDescription;
      public TextView lblDate;
      public TextView lblPrice;
      public TextView lblCurrency;
      public LinearLayout vPrice;
      public LinearLayout vLink;
      public ImageView imgPhoto;
    }
    
    /// <summary>
    /// Set to the adapter at the end of each OnCreateView call.
    /// </summary>
    public static ActionForm self = null;
    /// <summary>
    /// The action of the page most recently instantiated or made primary; UpdateHolder must set it
    /// before OnCreateView, InitLinkList or imgPhoto_Click read it.
    /// </summary>
    private MarketingAction action = null;
    private Android.App.Activity context = null;
    private List<MarketingAction> actionList = null;


    // Компоненты
    private TextView lblName;
    private TextView lblDescription;
    private TextView lblDate;
    private TextView lblPrice;
    private TextView lblCurrency;
    private LinearLayout vPrice;
    private LinearLayout vLink;
    private ImageView imgPhoto;


    // Инициализация компонентов формы
    void OnCreateView()
    {
      Util.SetTextFont(AppConfig.ProductTextFont, AppConfig.ProductOnCardTextSize, AppConfig.ProductOnCardTextBold, lblName);
      lblName.SetTextColor(AppColor.ProductText);
      // A null name becomes an empty string before trimming, and ToUpper receives the config flag
      // for upper-case text.
      lblName.SetText((action.Name ?? string.Empty).Trim().ToUpper(AppConfig.ProductTextUpper));

      // Валюта
      lblCurrency.SetHidden(true);

      // Стоимость
      vPrice.SetVisible(action.Price > 0);
      // Only a positive price shows the price block; zero or a negative price hides it and skips
      // formatting.
      if (vPrice.IsVisible())
      {
        Util.SetTextFont(AppConfig.PriceTextBold, lblPrice, lblCurrency);
        lblPrice.SetTextColor(AppColor.Price);
        lblCurrency.SetTextColor(AppColor.Price);
        lblPrice.SetText(action.Price.ToCurrencyStr());
      }

      // Время действия от и до
      lblDate.SetVisible(action.PeriodFrom.HasValue || action.PeriodTo.HasValue);
      if (lblDate.IsVisible())
      {
        Util.SetTextFont(AppConfig.FontSizeSmall, lblDate);
        lblDate.SetTextColor(AppColor.DescriptionOnCardText);
        string strPeriod = string.Empty;
        // Each bound is added only if present: with both dates the text reads "с <from> по <to>",
        // and with only an end date just the "по" part remains.
        if (action.PeriodFrom.HasValue) strPeriod += string.Format("{0} {1} ", "с", action.PeriodFrom.Value.ToString("dd.MM.yyyy"));
        if (action.PeriodTo.HasValue) strPeriod += string.Format("{0} {1}", "по", action.PeriodTo.Value.ToString("dd.MM.yyyy"));
        lblDate.SetText("Период действия {0}".ToFormat(strPeriod));
      }
      else lblDate.SetText(string.Empty);

      // Описание
      lblDescription.SetVisible(action.Description.IsNotNull());
      if (lblDescription.IsVisible())
      {
        Util.SetTextFont(AppConfig.FontSizeSmall, lblDescription);
        lblDescription.SetTextColor(AppColor.DescriptionText);
        lblDescription.SetText(action.Description);
      }
      else lblDescription.SetText(string.Empty);

      // Builds the link rows for the current action into the vLink field.
      InitLinkList();

      // Список акций
      if (AppConfig.External.MetricaEventListActionSelect) Metrica.EventActionSelect(AppSettings.OwnerPhoneFull, action.Name);

      // Текущая форма
      self = this;
    }



    /// <summary>
    /// If parsing the extra throws, the host activity is closed through CloseForm and actionList
    /// stays null, which Count treats as zero pages.
    /// </summary>
    public ActionForm(Android.App.Activity context, Intent intent)
    {
      this.context = context;

      try
      {
        actionList = JsonConvert.DeserializeObject<List<MarketingAction>>(intent.GetStringExtra("paramActionList") ?? string.Empty);
      }
      catch
      {
        CloseForm();
      }
    }



    public override int Count
    {
      // A null list from a failed parse yields zero pages.
      get { return actionList != null ? actionList.Count : 0; }
    }


    public override Java.Lang.Object InstantiateItem(Android.Views.ViewGroup container, int position)
    {
      ViewHolder holder = new ViewHolder();
      holder.Position = position;

      View view = Android.Views.LayoutInflater.From(context).Inflate(Resource.Layout.form_action_cell, container, false);
      View btnBack = view.FindViewById<Button>(Resource.Id.btnBack);
      ImageView imgView = view.FindViewById<ImageView>(Resource.Id.imgPhoto);
      holder.lblName = view.FindViewById<TextView>(Resource.Id.lblName);
      holder.vPrice = view.FindViewById<LinearLayout>(Resource.Id.vPrice);
      holder.lblPrice = view.FindViewById<TextView>(Resource.Id.lblPrice);
      holder.lblCurrency = view.FindViewById<TextView>(Resource.Id.lblCurrency);
      holder.lblDate = view.FindViewById<TextView>(Resource.Id.lblDate);
      holder.lblDescription = view.FindViewById<TextView>(Resource.Id.lblDescription);
      holder.vLink = view.FindViewById<LinearLayout>(Resource.Id.vLink);
      holder.imgPhoto = view.FindViewById<ImageView>(Resource.Id.imgPhoto);

      // The pager only requests positions below Count, so this index is within actionList.
      holder.action = actionList[position];
      // Must run before OnCreateView, which fills the shared fields rather than the holder
      // directly.
      UpdateHolder(holder);

      if (AppConfig.CaptionImageBG) view.FindViewById<ImageView>(Resource.Id.imgBackground).Visibility = ViewStates.Visible;

      // Клик по кнопке назад
      btnBack.Click -= btnBack_Click;
      btnBack.Click += btnBack_Click;

      // Компоненты
      OnCreateView();

      // Клик по картинке
      holder.imgPhoto.Click -= imgPhoto_Click;
      holder.imgPhoto.Click += imgPhoto_Click;

      // Загрузка изображения
      string fileName = DatabaseHelper.GetPhotoFileName(holder.action.Id, holder.action.ImageId, AppSettings.ImageSizeFull);
      // The file name is stored on the image view so the click handler can read it back from the
      // sender.
      holder.imgPhoto.SetIdentity(fileName);
      // imgView and holder.imgPhoto are the same view, found by the same id.
      LoadImage(imgView, fileName);

      // Сохранение класса
      view.Tag = holder;

      ((Android.Support.V4.View.ViewPager)container.JavaCast<Android.Support.V4.View.ViewPager>()).AddView(view);
      // The returned view is also the key object that IsViewFromObject compares by reference.
      return view;

      void btnBack_Click(object senderm, EventArgs e)
      {
        CloseForm(); // Обработка нажатия кнопки Назад
      }
    }

    private void imgPhoto_Click(object sender, EventArgs e)
    {
      // Checks the adapter's current action set by UpdateHolder, not the holder behind the clicked
      // view.
      if (!action.IsImageExist) return;

      // Увеличение фото на полный экран
      string fileName = (sender as ImageView).GetIdentity();
      // The zoom screen opens only when a stored full-size photo exists for that file name.
      if (fileName == null || DatabaseHelper.GetPhoto(fileName, AppSettings.ImageSizeFull) == null) return;

      Intent intent = new Intent(context, typeof(PhotoZoomActivity));
      intent.PutExtra("paramPhotoFileName", fileName);
      context.StartActivity(intent, Android.App.ActivityOptions.MakeCustomAnimation(context, Resource.Animation.fadein, Resource.Animation.fadeout).ToBundle());
    }


    // Обновить класс
    private void UpdateHolder(ViewHolder holder)
    {
      // Запомнить текущую страницу
      action = holder.action;
      // Copies every holder reference into the adapter fields, so later calls to OnCreateView,
      // InitLinkList and imgPhoto_Click work on this page.
      lblName = holder.lblName;
      vPrice = holder.vPrice;
      lblPrice = holder.lblPrice;
      lblCurrency = holder.lblCurrency;
      lblDescription = holder.lblDescription;
      lblDate = holder.lblDate;
      vLink = holder.vLink;
      imgPhoto = holder.imgPhoto;
    }


    public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
    {
      base.SetPrimaryItem(container, position, @object);

      // Обновить холдер
      if (this.position == position || position > actionList.Count) return;
      // Searches the pager's child views for the Tag whose saved Position matches; if that page is
      // not attached yet, nothing changes and a later call can try again.
      ViewHolder holder = null;
      for (int i = 0; i < container.ChildCount; i++)
      {
        if (container.GetChildAt(i).Tag != null && container.GetChildAt(i).Tag is ViewHolder && ((ViewHolder)container.GetChildAt(i).Tag).Position == position)
          holder = (ViewHolder)container.GetChildAt(i).Tag;
      }
      if (holder == null) return;

      // Stored only after a holder is found; after that, repeated calls for the same position
      // return early.
      this.position = position;
      UpdateHolder(holder);
    }

    /// <summary>
    /// -1 means no page has been made primary yet, so the first call for any page index looks up a
    /// holder.
    /// </summary>
    private int position = -1;


    private void InitLinkList()
    {
      // With no link list, vLink is left as it was.
      if (action?.LinkList == null) return;
      vLink.RemoveAllViews();

      // Density converts dp to pixels: at density 2.0 the 28 dp icon becomes 56 px and the 3 dp
      // margin becomes 6 px.
      float scale = context.Resources.DisplayMetrics.Density;

      // Иконка ссылки
      LinearLayout.LayoutParams imgParams = new LinearLayout.LayoutParams((int)(28 * scale), (int)(28 * scale));
      int intVMarginImage = (int)(3 * scale);
      int intMarginText = (int)(5 * scale);
      imgParams.SetMargins(0, intVMarginImage, 0, intVMarginImage);
      imgParams.Gravity = GravityFlags.Top;

      // Текст ссылки
      LinearLayout.LayoutParams txtParams = new LinearLayout.LayoutParams(-1, -2);
      txtParams.SetMargins(intMarginText, 0, 0, 0);
      txtParams.Gravity = GravityFlags.CenterVertical;

      // Цикл по ссылкам
      foreach (string link in action.LinkList)
      {
        // Each link gets its own horizontal row holding an icon and a label; this local vLink
        // hides the field, so this.vLink is the container.
        LinearLayout vLink = new LinearLayout(context) { Orientation = Orientation.Horizontal };
        vLink.LayoutParameters = new LinearLayout.LayoutParams(-1, -2);
        this.vLink.AddView(vLink);

        // Иконка ссылки
        ImageView imgLink = new ImageView(context);
        imgLink.SetImage(Resource.Drawable.ic_link);
        // All rows share the same imgParams and txtParams objects.
        imgLink.LayoutParameters = imgParams;
        imgLink.RequestLayout();
        vLink.AddView(imgLink);

        // Текст ссылки
        TextView lblLink = new TextView(context);
        lblLink.LayoutParameters = txtParams;
        lblLink.RequestLayout();
        lblLink.SetPadding(intMarginText, intMarginText, intMarginText, intMarginText);
        Util.SetTextFont(AppConfig.FontSizeMedium, lblLink);
        lblLink.SetTextColor(AppColor.Link);
        lblLink.SetText(link);
        lblLink.SetBackgroundResource(Resource.Drawable.key_edit);
        lblLink.Gravity = GravityFlags.CenterVertical;
        lblLink.Click -= btnLink_Click;
        lblLink.Click += btnLink_Click;
        // The URL is stored on the label so the shared handler can read it from the sender.
        lblLink.SetIdentity(link);
        vLink.AddView(lblLink);
      }

      void btnLink_Click(object sender, EventArgs n)
      {
        // Ссылка - клик
        CallUrl((sender as TextView).GetIdentity());
      }
    }


    // Вызов ссылки
    private void CallUrl(string url)
    {
      // A null URL does nothing.
      if (url.IsNull()) return;

      try
      {
        // If starting the ACTION_VIEW intent throws, for example because no app handles the URI, a
        // toast is shown instead.
        context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
      }
      catch
      {
        Util.ToastShow("Не удается открыть ссылку", 0, context);
      }
    }


    // Загрузка картинки в компонент
    private static void LoadImage(ImageView imageView, string fileName)
    {
      // Loading is handed to ProductForm's loader.
      ProductForm.LoadImage(imageView, fileName);
    }


    /// <summary>
    /// Reloads the photo of the first attached page whose action Id matches, then stops; pages that
    /// are not attached are not touched.
    /// </summary>
    public static void UpdateImage(ViewGroup vPager, Guid actionId, string fileName)
    {
      for (int i = 0; i < vPager.ChildCount; i++)
      {
        if (vPager.GetChildAt(i).Tag != null && vPager.GetChildAt(i).Tag is ViewHolder && ((ViewHolder)vPager.GetChildAt(i).Tag).action.Id == actionId)
        {
          LoadImage(vPager.GetChildAt(i).FindViewById<ImageView>(Resource.Id.imgPhoto), fileName);
          return;
        }
      }
    }




    // Обработка нажатия кнопки Назад
    private void CloseForm()
    {
      ((ActionPageForm)context).CloseForm();
    }

    /// <summary>
    /// Removes the page view from the pager; this is the counterpart of AddView in InstantiateItem.
    /// </summary>
    public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
    {
      (container.JavaCast<Android.Support.V4.View.ViewPager>()).RemoveView(@object as View);
    }

    public override bool IsViewFromObject(View view, Java.Lang.Object @object)
    {
      // Pages are identified by the view itself, as InstantiateItem returns it.
      return view == @object;
    }
  }
}
