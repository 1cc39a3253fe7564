// Stand-in for the WPF-UI package (Wpf.Ui.Controls): a side list of items and a frame that shows the pages.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Wpf.Ui.Controls
{
    public interface INavigationView
    {
        bool Navigate(Type pageType);
    }

    public interface INavigableView<out T>
    {
        T ViewModel { get; }
    }

    /// <summary>Told by the navigation when its page is shown or left.</summary>
    public interface INavigationAware
    {
        void OnNavigatedTo();

        void OnNavigatedFrom();
    }

    public class NavigationViewItem : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(object), typeof(NavigationViewItem), new PropertyMetadata(null));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(NavigationViewItem), new PropertyMetadata(false));

        static NavigationViewItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationViewItem), new FrameworkPropertyMetadata(typeof(NavigationViewItem)));
        }

        public object Icon
        {
            get => GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        /// <summary>True while its page is shown (drives the highlight).</summary>
        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public Type TargetPageType { get; set; }
    }

    public class NavigationView : Control, INavigationView
    {
        public static readonly DependencyProperty MenuItemsSourceProperty =
            DependencyProperty.Register(nameof(MenuItemsSource), typeof(IEnumerable), typeof(NavigationView), new PropertyMetadata(null));

        public static readonly DependencyProperty FooterMenuItemsSourceProperty =
            DependencyProperty.Register(nameof(FooterMenuItemsSource), typeof(IEnumerable), typeof(NavigationView), new PropertyMetadata(null));

        public static readonly DependencyProperty AutoSuggestBoxProperty =
            DependencyProperty.Register(nameof(AutoSuggestBox), typeof(AutoSuggestBox), typeof(NavigationView), new PropertyMetadata(null));

        private IPageService _pageService;
        private Frame _frame;
        private FrameworkElement _page;

        static NavigationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NavigationView), new FrameworkPropertyMetadata(typeof(NavigationView)));
        }

        public NavigationView()
        {
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnItemClick));
        }

        public event TypedEventHandler<NavigationView, RoutedEventArgs> SelectionChanged;

        public IEnumerable MenuItemsSource
        {
            get => (IEnumerable)GetValue(MenuItemsSourceProperty);
            set => SetValue(MenuItemsSourceProperty, value);
        }

        public IEnumerable FooterMenuItemsSource
        {
            get => (IEnumerable)GetValue(FooterMenuItemsSourceProperty);
            set => SetValue(FooterMenuItemsSourceProperty, value);
        }

        public AutoSuggestBox AutoSuggestBox
        {
            get => (AutoSuggestBox)GetValue(AutoSuggestBoxProperty);
            set => SetValue(AutoSuggestBoxProperty, value);
        }

        public NavigationViewItem SelectedItem { get; private set; }

        public void SetPageService(IPageService pageService)
        {
            _pageService = pageService;
        }

        public bool Navigate(Type pageType)
        {
            var page = _pageService?.GetPage(pageType);
            if (page == null)
                return false;

            if (_page != page)
            {
                Notify(_page, false);
                _page = page;
                // Frame 里的页面不继承窗口的文字颜色，直接引用主题画刷
                page.SetResourceReference(TextElement.ForegroundProperty, "TextFillColorPrimaryBrush");
                if (_frame != null)
                    _frame.Navigate(page);
                Notify(page, true);
            }

            var item = FindItem(MenuItemsSource, pageType) ?? FindItem(FooterMenuItemsSource, pageType);
            if (SelectedItem != null)
                SelectedItem.IsActive = false;
            SelectedItem = item;
            if (item != null)
                item.IsActive = true;
            SelectionChanged?.Invoke(this, new RoutedEventArgs());
            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _frame = GetTemplateChild("PART_Frame") as Frame;
            if (_frame == null)
                return;
            _frame.NavigationUIVisibility = NavigationUIVisibility.Hidden;
            // 不保留历史记录，页面由页面服务管理
            _frame.Navigated += (s, e) => _frame.RemoveBackEntry();
            if (_page != null)
                _frame.Navigate(_page);
        }

        private void OnItemClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is NavigationViewItem item && item.TargetPageType != null)
            {
                e.Handled = true;
                Navigate(item.TargetPageType);
            }
        }

        private static NavigationViewItem FindItem(IEnumerable items, Type pageType)
        {
            return items?.OfType<NavigationViewItem>().FirstOrDefault(i => i.TargetPageType == pageType);
        }

        // 页面本身、它的 DataContext 和 ViewModel 中实现了 INavigationAware 的都会收到通知
        private static void Notify(FrameworkElement page, bool to)
        {
            if (page == null)
                return;
            var targets = new List<INavigationAware>();
            foreach (var o in new[] { page, page.DataContext, (page as INavigableView<object>)?.ViewModel })
            {
                if (o is INavigationAware aware && !targets.Contains(aware))
                    targets.Add(aware);
            }
            foreach (var aware in targets)
            {
                if (to)
                    aware.OnNavigatedTo();
                else
                    aware.OnNavigatedFrom();
            }
        }
    }
}
