/*
 * Hosts a stack of child activities inside one ActivityGroup and keeps their ids in idList, with
 * the visible child last and GroupListForm as the root at index 0. StartChildActivity pushes a
 * child or reuses the one on top. FinishActivityFromChild pops the top child and re-shows the one
 * below, and FinishChildActivity unwinds straight to the root. Back presses are caught on key-up
 * and routed through OnBackPressed, so the stack is popped before the parent TabHostForm gets the
 * press. OnActivityResult hands results from forms started with the REQUEST codes to whichever
 * child is on top.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.Animations;

namespace DeliveryMobile
{
    [Obsolete]
    [Activity(Label = "Группы", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class GroupListActivityGroup : ActivityGroup
    {
        /// <summary>
        /// Stack of LocalActivityManager ids, one per live child; back navigation never pops index
        /// 0.
        /// </summary>
        private List<string> idList;
        
        /// <summary>
        /// Request codes whose results OnActivityResult delivers to the top child; each value must
        /// be distinct so the switch picks exactly one case.
        /// </summary>
        public const Int32 REQUEST_CODE_PRODUCT_FORM = 1;
        public const Int32 REQUEST_CODE_PROFILELOGINFORM = 2;
        public const Int32 REQUESTCODE_ORDERTYPE_ADDRESS_LIST = 3;
        public const Int32 REQUESTCODE_ORDERTYPE_TERMINAL_LIST = 4;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            idList = new List<string>();
            
            StartChildActivity(typeof(GroupListForm).Name, new Intent(this, typeof(GroupListForm)));
        }
        
        public void StartChildActivity(String id, Intent intent)
        {
            // Only the top id counts as already started; an id lower in the stack is handled as a
            // new start.
            var isAlreadyStarted = idList.Count > 0 && idList[idList.Count - 1] == id;
            
            if (isAlreadyStarted)
            {
                // Starting the child that is already on top reuses it with SingleTop, so it is not
                // stacked a second time.
                intent.AddFlags(ActivityFlags.SingleTop);
            }
            else
            {
                intent.AddFlags(ActivityFlags.ClearTop);
            }
            
            if (idList.Count > 0)
            {
                // The outgoing child slides out only when something is already shown; the first
                // start from OnCreate has nothing to animate.
                LocalActivityManager.CurrentActivity?.Window?.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_right_to_left));
            }
            
            Window window = LocalActivityManager.StartActivity(id, intent);
            if (window == null)
            {
                // A failed start leaves idList and the displayed view unchanged.
                return;
            }
            
            if (idList.Count > 0 && window != null)
            {
                window.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_left_to_right));
            }
            
            // A reused top id is not pushed again, so idList never holds the same id twice in a
            // row.
            if (!isAlreadyStarted)
            {
                idList.Add(id);
            }
            
            // The group displays only this child's decor view; the other children stay alive in
            // the manager but off screen.
            SetContentView(window.DecorView);
        }
        
        public void FinishChildActivity()
        {
            // With only the root, or nothing at all, there is nothing to unwind.
            if ((idList?.Count ?? 0) <= 1)
            {
                return;
            }
            
            // Pops from the top down: for [A, B, C], C is destroyed, then B, leaving [A].
            while (idList.Count > 1)
            {
                // Переходим в activity находящиеся где-то в середине (для издания любого приложения не понадобится => нет никакой анимации)
                LocalActivityManager.DestroyActivity(idList[idList.Count - 1], true);
                
                idList.RemoveAt(idList.Count - 1);
            }
            
            // The root comes back with its own stored intent plus SingleTop, so the surviving
            // instance is shown again rather than a new one.
            Intent intent = LocalActivityManager.GetActivity(idList[0])?.Intent;
            if (intent == null)
            {
                return;
            }
            
            Window window = LocalActivityManager.StartActivity(idList[0], intent.AddFlags(ActivityFlags.SingleTop));
            if (window == null)
            {
                return;
            }
            
            SetContentView(window.DecorView);
        }
        
        /// <summary>
        /// Ignores both child and requestCode and always closes the top entry of idList;
        /// OnBackPressed calls it with requestCode 0.
        /// </summary>
        public override void FinishActivityFromChild(Activity child, int requestCode)
        {
            if ((idList?.Count ?? 0) <= 0)
            {
                return;
            }
            
            var index = idList.Count - 1;
            
            // Если находимся уже в первом окне то закрываем приложение
            if (index < 1)
            {
                Finish();
                return;
            }
            
            // Запускаем анимацию при закрытии текущего activity, нужно для дальнейшей прорисовки
            LocalActivityManager.CurrentActivity?.Window?.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.slide_animation));
            
            // Закрываем текущее окно
            LocalActivityManager.DestroyActivity(idList[index], true);
            // Example: for [A, B, C], index is 2, so C is destroyed, idList becomes [A, B], index
            // drops to 1, and B is shown again.
            idList.RemoveAt(index);
            
            // Переходим к предыдущему окну
            index--;
            
            if (idList.Count <= 0)
            {
                return;
            }
            
            string id = this.idList[index];
            
            Intent intent = LocalActivityManager.GetActivity(id)?.Intent;
            if (intent == null)
            {
                return;
            }
            
            // SingleTop brings back the surviving instance so its state survives instead of being
            // recreated.
            Window window = LocalActivityManager.StartActivity(id, intent.AddFlags(ActivityFlags.SingleTop));
            if (window == null)
            {
                return;
            }
            
            if (window != null)
            {
                // The hold animation keeps the revealed child still while the closing one plays
                // slide_animation.
                window.DecorView?.StartAnimation(AnimationUtils.LoadAnimation(this, Resource.Animation.hold));
            }
            
            SetContentView(window.DecorView);
        }
        
        public override void OnBackPressed()
        {
            // With two or more entries the top child is popped; with one or none the press goes to
            // the parent, and nothing happens if the parent is not a TabHostForm.
            int index = idList?.Count ?? 0;
            if (index > 1) // так-как 0 индекс окна никогда не закрывается больше 1
            {
                // Закрытие текущего окна
                Activity activity = LocalActivityManager.GetActivity(idList[index - 1]);
                if (activity == null)
                {
                    return;
                }
                
                FinishActivityFromChild(activity, 0);
            }
            else // В противном случае закрывается таб контроллер
            {
                ((Activity)(Parent as TabHostForm))?.OnBackPressed();
            }
        }
        
        public override Boolean OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                // Consuming Back on key-down stops the base class from acting on it, so each press
                // is handled once, on key-up.
                return true;
            }
            return base.OnKeyDown(keyCode, e);
        }
        
        public override Boolean OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Back)
            {
                OnBackPressed();
                return true;
            }
            return base.OnKeyUp(keyCode, e);
        }
        
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // With an empty stack there is no child to deliver the result to.
            if ((idList?.Count ?? 0) <= 0)
            {
                return;
            }
            
            switch (requestCode)
            {
                case REQUEST_CODE_PRODUCT_FORM:
                    if (data == null)
                    {
                        return;
                    }
                    
                    // A product page returns paramPosition only when it closes on a different
                    // page; a missing value reads as -1 and stops here.
                    int position = data.GetIntExtra("paramPosition", -1);
                    if (position < 0)
                    {
                        return;
                    }
                    
                    // The top child may be a GroupListForm or a ProductListForm; any other type
                    // ignores the scroll request.
                    Activity activityProduct = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (activityProduct == null)
                    {
                        return;
                    }
                    
                    GroupListForm groupActivity = activityProduct as GroupListForm;
                    if (groupActivity != null)
                    {
                        groupActivity?.ScrollToProductPosition(position);
                    }
                    else
                    {
                        ProductListForm productActivity = activityProduct as ProductListForm;
                        
                        if (productActivity != null)
                        {
                            productActivity?.ScrollToProductPosition(position);
                        }
                    }
                    break;
                
                // Страница авторизации
                case REQUEST_CODE_PROFILELOGINFORM:
                    
                    // Checkout continues only if the condition that forced the login
                    // (authorization required while the bonus system is off) no longer holds.
                    if (AppConfig.External.OrderSendAuthorizationRequired && !AppSettings.BonusSystem.IsActive)
                    {
                        return;
                    }
                    
                    Activity activityLogin = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (activityLogin == null)
                    {
                        return;
                    }
                    
                    ProductListForm productListActivityLogin = activityLogin as ProductListForm;
                    if (productListActivityLogin != null)
                    {
                        productListActivityLogin?.ShowOrderCheckoutActivity(null, null);
                    }
                    break;
                
                // Форма адресов клиента
                case REQUESTCODE_ORDERTYPE_ADDRESS_LIST:
                    
                    // A cancelled result or one without data leaves the top form untouched.
                    if (resultCode != Result.Ok || data == null)
                    {
                        return;
                    }
                    
                    Activity activityAddress = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (activityAddress == null)
                    {
                        return;
                    }
                    
                    GroupListForm groupActivityAddress = activityAddress as GroupListForm;
                    if (groupActivityAddress != null)
                    {
                        groupActivityAddress?.AddressListFormCallback(data);
                    }
                    break;
                
                // Форма терминалов самовывоза
                case REQUESTCODE_ORDERTYPE_TERMINAL_LIST:
                    
                    if (resultCode != Result.Ok || data == null)
                    {
                        return;
                    }
                    
                    Activity activityTerminal = LocalActivityManager.GetActivity(idList[idList.Count - 1]);
                    if (activityTerminal == null)
                    {
                        return;
                    }
                    
                    // Only a GroupListForm on top receives the terminal selection; other child
                    // types drop it.
                    GroupListForm groupActivityTerminal = activityTerminal as GroupListForm;
                    if (groupActivityTerminal != null)
                    {
                        groupActivityTerminal?.TerminalListFormCallback(data);
                    }
                    break;
            }
        }
    }
}
