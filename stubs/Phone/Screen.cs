// Stand-in for the Android phone: its screen. Finds the page the user sees (Shell's current page,
// the navigation and modal stacks, the popup stack) and prints it as text, one line a view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;

namespace Phone
{
    public partial class Screen
    {
        readonly ConditionalWeakTable<object, Dictionary<object, View>> itemViews = new ConditionalWeakTable<object, Dictionary<object, View>>();
        Page shown;

        public Application App => Application.Current;

        // The page the user sees under the popups.
        public Page CurrentPage
        {
            get
            {
                var main = App?.MainPage;
                if (main == null)
                    return null;
                var modal = main.Navigation.ModalStack.LastOrDefault();
                return Innermost(modal ?? main);
            }
        }

        static Page Innermost(Page page)
        {
            switch (page)
            {
                case Shell shell:
                    var content = shell.CurrentItem?.CurrentItem?.CurrentItem;
                    if (content != null)
                        ((IShellContentController)content).GetOrCreateContent();
                    return shell.CurrentPage ?? shell;
                case NavigationPage nav:
                    return nav.CurrentPage == null ? nav : Innermost(nav.CurrentPage);
                case FlyoutPage flyout:
                    return Innermost(flyout.IsPresented ? flyout.Flyout : flyout.Detail);
                case TabbedPage tabs:
                    return tabs.CurrentPage == null ? tabs : Innermost(tabs.CurrentPage);
                default:
                    return page;
            }
        }

        // The topmost thing the user acts on: the open popup, else the current page.
        public Element Top => (Element)TopPopup ?? CurrentPage;

        // Sends Appearing to a page that came into view and enables the platform on it.
        public void Refresh()
        {
            Watch();
            var main = App?.MainPage;
            if (main == null)
                return;
            Enable(main);
            foreach (var modal in main.Navigation.ModalStack)
                Enable(modal);
            var page = CurrentPage;
            if (page != null && page != shown)
            {
                var old = shown;
                shown = page;
                Enable(page);
                if (old != null && !IsInTree(old))
                    ((IPageController)old).SendDisappearing();
                ((IPageController)page).SendAppearing();
            }
        }

        bool IsInTree(Page page)
        {
            for (Element e = page; e != null; e = e.Parent)
                if (e is Application)
                    return e == App && (page.Navigation.NavigationStack.Contains(page) || page.Navigation.ModalStack.Contains(page) || page == CurrentPage);
            return false;
        }

        static void Enable(VisualElement element) => element.IsPlatformEnabled = true;

        readonly List<Page> flashed = new List<Page>();
        Application watched;

        // Popups that come and go while the phone waits for the app (a notification that closes
        // itself after a few seconds): the next screen shows each of them once, marked closed.
        void Watch()
        {
            if (App == null || App == watched)
                return;
            watched = App;
            flashed.Clear();
            App.PageAppearing += (_, page) =>
            {
                if (Popups().Contains(page) && !flashed.Contains(page))
                    flashed.Add(page);
            };
        }

        void RenderClosedPopups(StringBuilder text)
        {
            foreach (var popup in flashed.Where(p => !Popups().Contains(p)))
            {
                text.AppendLine("== popup " + popup.GetType().Name + " (closed) ==");
                Walk(popup, text, 1);
            }
            flashed.Clear();
        }

        public string Render()
        {
            Refresh();
            var text = new StringBuilder();
            if (FlyoutOpen)
                text.Append(RenderFlyout());
            var page = CurrentPage;
            if (page == null)
            {
                text.AppendLine("== (no page) ==");
            }
            else
            {
                text.AppendLine("== " + PageTitle(page) + " ==");
                RenderToolbar(page, text);
                Walk(page, text, 1);
            }
            RenderPopups(text);
            RenderClosedPopups(text);
            RenderDialogs(text);
            return text.ToString();
        }

        static string PageTitle(Page page)
        {
            var name = page.GetType().Name;
            return string.IsNullOrEmpty(page.Title) ? name : name + ": " + page.Title;
        }

        static void RenderToolbar(Page page, StringBuilder text)
        {
            foreach (var item in page.ToolbarItems.Where(t => !string.IsNullOrEmpty(t.Text) || t.IconImageSource != null))
                text.AppendLine("  [toolbar] " + (item.Text ?? Source(item.IconImageSource)));
        }

        // Children of an element as the user sees them.
        public IEnumerable<Element> Children(Element element)
        {
            var custom = CustomChildren(element);
            if (custom != null)
                return custom;
            if (element is ItemsView || element is ListView)
                return Enumerable.Empty<Element>();
            return ((IElementController)element).LogicalChildren.Where(c => c is View || c is Page);
        }

        public static bool Visible(Element element) => !(element is VisualElement v) || v.IsVisible;

        void Walk(Element element, StringBuilder text, int depth)
        {
            if (!Visible(element))
                return;
            LearnNames(element);
            var line = Describe(element);
            if (line != null)
                text.Append(' ', depth * 2).AppendLine(line);
            foreach (var item in Items(element))
            {
                var flat = ItemText(element, item);
                text.Append(' ', depth * 2 + 2).AppendLine("- " + flat);
            }
            foreach (var child in Children(element))
                Walk(child, text, line == null ? depth : depth + 1);
        }

        // An item of a list as one line: the texts of its view, flattened.
        public string ItemText(Element list, object item)
        {
            IEnumerable<string> texts = null;
            ItemTextsDx(list, item, ref texts);
            return string.Join(" | ", texts ?? Texts(ItemView(list, item), item));
        }

        // All texts of an item view, flattened.
        public IEnumerable<string> Texts(Element view, object item = null)
        {
            if (view == null)
            {
                if (item != null)
                    yield return item.ToString();
                yield break;
            }
            if (!Visible(view))
                yield break;
            var line = Describe(view);
            if (line != null)
                yield return line;
            foreach (var child in Children(view))
                foreach (var t in Texts(child))
                    yield return t;
        }

        // One line for a view, or null for a plain container.
        public string Describe(Element e)
        {
            var custom = CustomDescribe(e);
            if (custom != null)
                return custom;
            switch (e)
            {
                case Label l:
                    var t = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                    return string.IsNullOrWhiteSpace(t) ? null : t.Trim();
                case Button b:
                    return "[" + (b.Text ?? Source(b.ImageSource) ?? Name(b)) + "]";
                case ImageButton ib:
                    return "[" + (Name(ib) ?? Source(ib.Source)) + "]";
                case SearchBar sb:
                    return Field("search", sb, sb.Text, sb.Placeholder);
                case Entry en:
                    return Field(en.IsPassword ? "password" : "entry", en, en.IsPassword && !string.IsNullOrEmpty(en.Text) ? new string('*', en.Text.Length) : en.Text, en.Placeholder);
                case Editor ed:
                    return Field("editor", ed, ed.Text, ed.Placeholder);
                case Switch sw:
                    return "[switch" + NameSuffix(sw) + "] " + (sw.IsToggled ? "on" : "off");
                case CheckBox cb:
                    return "[check" + NameSuffix(cb) + "] " + (cb.IsChecked ? "x" : " ");
                case RadioButton rb:
                    return "(" + (rb.IsChecked ? "o" : " ") + ") " + rb.Content;
                case Picker p:
                    return "[picker" + NameSuffix(p) + "] " + (p.Title ?? "") + ": " + (p.SelectedIndex >= 0 ? ItemText(p, p.Items[p.SelectedIndex]) : "-");
                case DatePicker dp:
                    return "[date" + NameSuffix(dp) + "] " + dp.Date.ToString(string.IsNullOrEmpty(dp.Format) ? "d" : dp.Format);
                case TimePicker tp:
                    return "[time" + NameSuffix(tp) + "] " + DateTime.Today.Add(tp.Time).ToString(string.IsNullOrEmpty(tp.Format) ? "t" : tp.Format);
                case Stepper st:
                    return "[stepper" + NameSuffix(st) + "] " + st.Value;
                case Slider sl:
                    return "[slider" + NameSuffix(sl) + "] " + sl.Value;
                case ActivityIndicator ai:
                    return ai.IsRunning ? "[busy]" : null;
                case Image img:
                    // A picture the app got as data (a photo) shows even without a name.
                    if (img.Source is StreamImageSource && Name(img) == null)
                        return "[image " + Source(img.Source) + "]";
                    return Name(img) != null && img.Source != null ? "[image " + Name(img) + ": " + Source(img.Source) + "]" : null;
                case ListView lv:
                    return "[list" + NameSuffix(lv) + "]";
                case ItemsView iv:
                    return "[list" + NameSuffix(iv) + "]";
            }
            return null;
        }

        static string ItemText(Picker p, string text) => text;

        static string Field(string kind, Element e, string value, string placeholder) =>
            "[" + kind + NameSuffix(e) + "] " + (string.IsNullOrEmpty(value) ? "(" + placeholder + ")" : value);

        // x:Name and hand-built fields: the app's pages and views hold their named views in fields.
        public static Assembly AppAssembly { get; set; }

        static readonly ConditionalWeakTable<Element, string> names = new ConditionalWeakTable<Element, string>();

        public static void LearnNames(Element owner)
        {
            for (var type = owner.GetType(); type != null && type.Assembly == AppAssembly; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element named && named != owner)
                        names.AddOrUpdate(named, field.Name);
        }

        public static string Name(Element e)
        {
            if (names.TryGetValue(e, out var name))
                return name;
            return string.IsNullOrEmpty(e.StyleId) ? null : e.StyleId;
        }

        static string NameSuffix(Element e)
        {
            var n = Name(e);
            return n == null ? "" : " " + n;
        }

        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case StreamImageSource st: return Picture(st);
                case null: return null;
                default: return "image";
            }
        }

        static readonly ConditionalWeakTable<StreamImageSource, string> pictures = new ConditionalWeakTable<StreamImageSource, string>();

        // A picture given as data reads as its size, as the user sees it ("16x16 picture"), or
        // "no picture" when its data is not an image.
        static string Picture(StreamImageSource source)
        {
            if (pictures.TryGetValue(source, out var text))
                return text;
            try
            {
                using var stream = source.Stream?.Invoke(System.Threading.CancellationToken.None).GetAwaiter().GetResult();
                using var bitmap = stream == null ? null : SkiaSharp.SKBitmap.Decode(stream);
                text = bitmap == null ? "no picture" : bitmap.Width + "x" + bitmap.Height + " picture";
            }
            catch (Exception)
            {
                text = "no picture";
            }
            pictures.AddOrUpdate(source, text);
            return text;
        }

        // The items a list shows.
        public IEnumerable<object> Items(Element element)
        {
            IEnumerable source = null;
            switch (element)
            {
                case ListView lv:
                    source = lv.ItemsSource;
                    if (lv.IsGroupingEnabled && source != null)
                        return Flatten(source);
                    break;
                case ItemsView iv:
                    source = iv.ItemsSource;
                    if (iv is GroupableItemsView g && g.IsGrouped && source != null)
                        return Flatten(source);
                    break;
                default:
                    source = CustomItems(element);
                    break;
            }
            return source == null ? Enumerable.Empty<object>() : source.Cast<object>().ToList();
        }

        static IEnumerable<object> Flatten(IEnumerable groups)
        {
            var all = new List<object>();
            foreach (var group in groups)
            {
                all.Add(group);
                if (group is IEnumerable inner && !(group is string))
                    all.AddRange(inner.Cast<object>());
            }
            return all;
        }

        // The view built from the list's template for one item, kept so that it keeps its state.
        public View ItemView(Element list, object item)
        {
            if (item == null)
                return null;
            View view = null;
            ItemViewDx(list, item, ref view);
            if (view != null)
                return view;
            var views = itemViews.GetOrCreateValue(list);
            if (views.TryGetValue(item, out view))
                return view;
            var template = ItemTemplate(list, item);
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, list);
            if (template == null)
                return null;
            var content = template.CreateContent();
            view = content is ViewCell cell ? cell.View : content as View;
            if (content is TextCell textCell)
                view = new Label { Text = textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " / " + textCell.Detail) };
            if (view == null)
                return null;
            if (content is Cell c)
                c.Parent = list;
            else
                view.Parent = list;
            if (content is BindableObject b)
                b.BindingContext = item;
            view.BindingContext = item;
            views[item] = view;
            return view;
        }

        DataTemplate ItemTemplate(Element list, object item)
        {
            switch (list)
            {
                case ListView lv:
                    if (lv.IsGroupingEnabled && lv.ItemsSource is IEnumerable groups && groups.Cast<object>().Contains(item))
                        return lv.GroupHeaderTemplate;
                    return lv.ItemTemplate;
                case GroupableItemsView g when g.IsGrouped && g.ItemsSource is IEnumerable groups2 && groups2.Cast<object>().Contains(item):
                    return g.GroupHeaderTemplate;
                case ItemsView iv:
                    return iv.ItemTemplate;
            }
            return CustomItemTemplate(list, item);
        }

        public void Forget(Element list) => itemViews.Remove(list);

        void RenderPopups(StringBuilder text)
        {
            foreach (var popup in Popups())
            {
                text.AppendLine("== popup " + popup.GetType().Name + " ==");
                Walk(popup, text, 1);
            }
        }

        void RenderDialogs(StringBuilder text)
        {
            foreach (var line in Dialogs.Describe())
                text.AppendLine(line);
        }

        public Dialogs Dialogs { get; } = new Dialogs();

        readonly Dictionary<DataTemplate, View> flyoutViews = new Dictionary<DataTemplate, View>();

        // The flyout's header and footer, built from the shell's templates.
        public IEnumerable<View> FlyoutViews(Shell shell)
        {
            foreach (var template in new[] { shell.FlyoutHeaderTemplate, shell.FlyoutFooterTemplate })
            {
                if (template == null)
                    continue;
                if (!flyoutViews.TryGetValue(template, out var view))
                {
                    view = (View)template.CreateContent();
                    view.Parent = shell;
                    flyoutViews[template] = view;
                }
                view.BindingContext = shell.BindingContext;
                yield return view;
            }
        }

        // Opened by the phone's `flyout`, shown above the page until the next command.
        public bool FlyoutOpen { get; set; }

        public string RenderFlyout()
        {
            var text = new StringBuilder("== flyout ==\n");
            if (App?.MainPage is Shell shell)
            {
                var views = FlyoutViews(shell).ToList();
                if (views.Count > 0)
                    Walk(views[0], text, 1);
                foreach (var item in shell.Items.Where(i => i.FlyoutItemIsVisible))
                    text.AppendLine("  > " + item.Title);
                foreach (var footer in views.Skip(1))
                    Walk(footer, text, 1);
            }
            return text.ToString();
        }

        // Extension points filled by the parts of the phone that know the stand-in controls:
        // DevicesMisc.cs (popups, dialogs, devices) and DevExpress.cs (the DevExpress controls).
        partial void DescribeMisc(Element e, ref string line);
        partial void DescribeDx(Element e, ref string line);
        partial void ChildrenDx(Element e, ref IEnumerable<Element> children);
        partial void ItemsDx(Element e, ref IEnumerable items);
        partial void ItemTemplateDx(Element e, object item, ref DataTemplate template);
        partial void ItemViewDx(Element e, object item, ref View view);
        partial void ItemTextsDx(Element e, object item, ref IEnumerable<string> texts);
        partial void PopupsMisc(ref IEnumerable<Page> popups);

        string CustomDescribe(Element e)
        {
            string line = null;
            DescribeMisc(e, ref line);
            if (line == null)
                DescribeDx(e, ref line);
            return line;
        }

        IEnumerable<Element> CustomChildren(Element e)
        {
            IEnumerable<Element> children = null;
            ChildrenDx(e, ref children);
            return children;
        }

        IEnumerable CustomItems(Element e)
        {
            IEnumerable items = null;
            ItemsDx(e, ref items);
            return items;
        }

        DataTemplate CustomItemTemplate(Element e, object item)
        {
            DataTemplate template = null;
            ItemTemplateDx(e, item, ref template);
            return template;
        }

        public IEnumerable<Page> Popups()
        {
            IEnumerable<Page> popups = null;
            PopupsMisc(ref popups);
            return popups ?? Enumerable.Empty<Page>();
        }

        Page TopPopup => Popups().LastOrDefault();
    }
}
