// Stand-in for DevExpress.XamarinForms (not served here).
// DrawerView: holds MainContent and DrawerContent and shows the drawer while IsDrawerOpened (kept
// two-way), the main content otherwise; both stay in the tree (as on the device), so the hidden
// one keeps its binding context and its bindings.
using System;
using Xamarin.Forms;

namespace DevExpress.XamarinForms.Navigation
{
    /// <summary>
    /// When IsDrawerOpened is true, this stub hides the main content and shows only the drawer in
    /// its place. DevExpress's DrawerView instead slides the drawer in from its side over or beside
    /// the main content, which stays partly in view.
    /// </summary>
    public class DrawerView : ContentView
    {
        public static readonly BindableProperty MainContentProperty = BindableProperty.Create(nameof(MainContent), typeof(View), typeof(DrawerView), null, propertyChanged: OnContentChanged);
        public static readonly BindableProperty DrawerContentProperty = BindableProperty.Create(nameof(DrawerContent), typeof(View), typeof(DrawerView), null, propertyChanged: OnContentChanged);
        public static readonly BindableProperty IsDrawerOpenedProperty = BindableProperty.Create(nameof(IsDrawerOpened), typeof(bool), typeof(DrawerView), false, BindingMode.TwoWay, propertyChanged: OnContentChanged);
        /// <summary>
        /// DrawerPosition, DrawerBehavior, DrawerWidth, ScrimColor and the shadow settings are
        /// stored but never read here, so they change nothing on screen. In DevExpress they set the
        /// drawer's side, motion, size, scrim and shadow.
        /// </summary>
        public static readonly BindableProperty DrawerPositionProperty = BindableProperty.Create(nameof(DrawerPosition), typeof(Position), typeof(DrawerView), Position.Left);
        public static readonly BindableProperty DrawerBehaviorProperty = BindableProperty.Create(nameof(DrawerBehavior), typeof(DrawerBehavior), typeof(DrawerView), DrawerBehavior.Default);
        public static readonly BindableProperty DrawerWidthProperty = BindableProperty.Create(nameof(DrawerWidth), typeof(TabItemLength), typeof(DrawerView), TabItemLength.Auto);
        public static readonly BindableProperty DrawerHeightProperty = BindableProperty.Create(nameof(DrawerHeight), typeof(double), typeof(DrawerView), -1d);
        public static readonly BindableProperty ScrimColorProperty = BindableProperty.Create(nameof(ScrimColor), typeof(Color), typeof(DrawerView), Color.Default);
        public static readonly BindableProperty IsDrawerShadowVisibleProperty = BindableProperty.Create(nameof(IsDrawerShadowVisible), typeof(bool), typeof(DrawerView), false);
        public static readonly BindableProperty DrawerShadowHeightProperty = BindableProperty.Create(nameof(DrawerShadowHeight), typeof(double), typeof(DrawerView), 0d);
        public static readonly BindableProperty DrawerShadowRadiusProperty = BindableProperty.Create(nameof(DrawerShadowRadius), typeof(double), typeof(DrawerView), 0d);

        public View MainContent { get => (View)GetValue(MainContentProperty); set => SetValue(MainContentProperty, value); }
        public View DrawerContent { get => (View)GetValue(DrawerContentProperty); set => SetValue(DrawerContentProperty, value); }
        public bool IsDrawerOpened { get => (bool)GetValue(IsDrawerOpenedProperty); set => SetValue(IsDrawerOpenedProperty, value); }
        public Position DrawerPosition { get => (Position)GetValue(DrawerPositionProperty); set => SetValue(DrawerPositionProperty, value); }
        public DrawerBehavior DrawerBehavior { get => (DrawerBehavior)GetValue(DrawerBehaviorProperty); set => SetValue(DrawerBehaviorProperty, value); }
        public TabItemLength DrawerWidth { get => (TabItemLength)GetValue(DrawerWidthProperty); set => SetValue(DrawerWidthProperty, value); }
        public double DrawerHeight { get => (double)GetValue(DrawerHeightProperty); set => SetValue(DrawerHeightProperty, value); }
        public Color ScrimColor { get => (Color)GetValue(ScrimColorProperty); set => SetValue(ScrimColorProperty, value); }
        public bool IsDrawerShadowVisible { get => (bool)GetValue(IsDrawerShadowVisibleProperty); set => SetValue(IsDrawerShadowVisibleProperty, value); }
        public double DrawerShadowHeight { get => (double)GetValue(DrawerShadowHeightProperty); set => SetValue(DrawerShadowHeightProperty, value); }
        public double DrawerShadowRadius { get => (double)GetValue(DrawerShadowRadiusProperty); set => SetValue(DrawerShadowRadiusProperty, value); }

        readonly ContentView mainHost = new ContentView();
        readonly ContentView drawerHost = new ContentView { IsVisible = false };

        public DrawerView()
        {
            Content = new Xamarin.Forms.Grid { Children = { mainHost, drawerHost } };
        }

        static void OnContentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var drawer = (DrawerView)bindable;
            if (drawer.mainHost.Content != drawer.MainContent)
                drawer.mainHost.Content = drawer.MainContent;
            if (drawer.drawerHost.Content != drawer.DrawerContent)
                drawer.drawerHost.Content = drawer.DrawerContent;
            drawer.drawerHost.IsVisible = drawer.IsDrawerOpened;
            drawer.mainHost.IsVisible = !drawer.IsDrawerOpened;
        }
    }

    public class DrawerStateChangedEventArgs : EventArgs
    {
    }
}
