// Stand-in for the Android phone: the user's hands. Each command acts on the screen the way a
// touch or a key would, then lets the app run until it is idle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;

namespace Phone
{
    public partial class Driver
    {
        public Screen Screen { get; } = new Screen();

        public static readonly TimeSpan ThinkTime = TimeSpan.FromSeconds(3);

        // The commands that act on the page (or the flyout, or the camera) under the dialogs.
        static readonly string[] Behind = { "tap", "type", "pick", "longpress", "check", "select", "flyout", "go", "up", "scroll", "scan", "sign" };

        public UiLoop Loop => PhonePlatform.Loop;

        public Driver()
        {
            Loop.IsWaitingForUser = () => Screen.Dialogs.Waiting;
            Loop.IsShowingProgress = () => Screen.Dialogs.Loading;
        }

        // Runs one command line; returns false for `quit`.
        public bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return true;
            // The user takes a few seconds between two actions; the flyout closes at the next one.
            Loop.AdvanceClock(ThinkTime);
            Screen.FlyoutOpen = false;
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            // A dialog or the loading dialog covers the page: the page behind takes no touch
            // until the dialog is answered or closes.
            if ((Screen.Dialogs.Waiting || Screen.Dialogs.Loading) && Behind.Contains(verb))
            {
                Say("a dialog is up: " + verb + " does not reach the page behind it (answer the dialog first)");
                Settle();
                return true;
            }
            switch (verb)
            {
                case "show":
                    break;
                case "tap":
                    Tap(rest);
                    break;
                case "type":
                    var (name, text) = Split(rest, n => TypeField(n) != null);
                    Type(name, text);
                    break;
                case "pick":
                    Pick(rest);
                    break;
                case "longpress":
                    LongPress(rest);
                    break;
                case "check":
                    var box = ToggleBeside(rest);
                    if (box == null)
                        Say("no check box beside: " + rest);
                    else
                        TapElement(box);
                    break;
                case "select":
                    var (field, item) = Split(rest, n => SelectField(n) != null);
                    Select(field, item);
                    break;
                case "flyout":
                    if (FlyoutEnabled())
                        Screen.FlyoutOpen = true;
                    else
                        Say("this page has no flyout");
                    break;
                case "go":
                    Shell.Current.GoToAsync(rest);
                    break;
                case "back":
                    Back();
                    break;
                case "up":
                    Up();
                    break;
                case "answer":
                    if (!Screen.Dialogs.Answer(rest))
                        Say("nothing to answer");
                    break;
                case "scroll":
                    // The user scrolls the lists to their end.
                    var scrolled = false;
                    ScrollDx(ref scrolled);
                    if (!scrolled)
                        Say("no list loads more");
                    break;
                case "wait":
                    Loop.RunFor(int.TryParse(rest, out var ms) ? ms : 500);
                    break;
                case "quit":
                    return false;
                default:
                    if (!Device(verb, rest))
                        Say("unknown command: " + verb);
                    break;
            }
            Settle();
            return true;
        }

        // Runs the app until it is idle and the page in view has had its Appearing.
        public void Settle()
        {
            Loop.RunUntilIdle();
            for (var i = 0; i < 5 && Screen.Refresh(); i++)
                Loop.RunUntilIdle();
        }

        static (string, string) Split(string rest)
        {
            var space = rest.IndexOf(' ');
            return space < 0 ? (rest, "") : (rest.Substring(0, space), rest.Substring(space + 1));
        }

        // A field's name may have several words: the longest start of the line that names a
        // field is the name, the rest the text.
        static (string, string) Split(string rest, Func<string, bool> names)
        {
            for (var space = rest.LastIndexOf(' '); space > 0; space = rest.LastIndexOf(' ', space - 1))
                if (names(rest.Substring(0, space)))
                    return (rest.Substring(0, space), rest.Substring(space + 1));
            return Split(rest);
        }

        public static void Say(string text) => Console.WriteLine("[phone] " + text);

        // Every visible element under the topmost popup or page, list item views included.
        public IEnumerable<Element> Visible(Element root = null)
        {
            root ??= Screen.Top;
            if (root == null || !Screen.Visible(root))
                yield break;
            Screen.LearnNames(root);
            yield return root;
            foreach (var item in Screen.Items(root))
            {
                var view = Screen.ItemView(root, item);
                if (view != null)
                    foreach (var e in Visible(view))
                        yield return e;
            }
            foreach (var child in Screen.Children(root))
                foreach (var e in Visible(child))
                    yield return e;
        }

        // The element named KEY, else the one whose text is KEY, else the one whose text holds
        // KEY; "KEY#N" takes the N-th of them on the screen (the second of two copy icons).
        Element Find(string key, Func<Element, bool> filter = null)
        {
            var nth = 1;
            var hash = key.LastIndexOf('#');
            if (hash > 0 && int.TryParse(key.Substring(hash + 1), out var n) && n > 0)
            {
                nth = n;
                key = key.Substring(0, hash);
            }
            var all = Visible().Where(e => filter == null || filter(e)).ToList();
            var named = all.Where(e => string.Equals(Screen.Name(e), key, StringComparison.OrdinalIgnoreCase)).ToList();
            var same = all.Where(e => string.Equals(Text(e), key, StringComparison.OrdinalIgnoreCase)).ToList();
            var holding = all.Where(e => Text(e)?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            var matches = named.Count > 0 ? named : same.Count > 0 ? same : holding;
            return matches.Skip(nth - 1).FirstOrDefault();
        }

        // The first element that passes the filter in the list item whose text holds key (the
        // quantity field of a row).
        Element InItem(string key, Func<Element, bool> filter)
        {
            foreach (var list in Visible().Where(e => Screen.Items(e).Any()).ToList())
                foreach (var item in Screen.Items(list))
                    if (Screen.ItemText(list, item).IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        var view = Screen.ItemView(list, item);
                        var found = view == null ? null : Visible(view).FirstOrDefault(filter);
                        if (found != null)
                            return found;
                    }
            return null;
        }

        // What a caption belongs to: the first thing that takes a tap in the nearest container of
        // the label whose text is key (a file's icon above its name).
        Element Captioned(string key)
        {
            var label = Visible().OfType<Label>().FirstOrDefault(l => string.Equals(Text(l)?.Trim(), key, StringComparison.OrdinalIgnoreCase));
            for (var p = label?.Parent; p != null && !(p is Page); p = p.Parent)
            {
                var found = Visible(p).FirstOrDefault(x => x != label && Tappable(x));
                if (found != null)
                    return found;
            }
            return null;
        }

        // A field named by the label shown just before it (a caption above an unnamed field).
        Element AfterLabel(string key, Func<Element, bool> filter)
        {
            var all = Visible().ToList();
            var label = all.FindIndex(e => e is Label && string.Equals(Text(e)?.Trim(), key, StringComparison.OrdinalIgnoreCase));
            if (label < 0)
                label = all.FindIndex(e => e is Label && Text(e)?.Trim().StartsWith(key, StringComparison.OrdinalIgnoreCase) == true);
            return label < 0 ? null : all.Skip(label + 1).FirstOrDefault(filter);
        }

        string Text(Element e)
        {
            switch (e)
            {
                case Button b: return b.Text ?? Screen.Source(b.ImageSource);
                case ImageButton ib: return Screen.Source(ib.Source);
                case Image img: return TapTarget(img) != null ? Screen.Source(img.Source) : null;
                case Label l: return l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
                case Entry en: return en.Placeholder;
                case Editor ed: return ed.Placeholder;
                case SearchBar sb: return sb.Placeholder;
                case Picker p: return p.Title;
                case RadioButton rb: return rb.Content?.ToString();
            }
            return CustomText(e);
        }

        public void Tap(string key)
        {
            var page = Screen.CurrentPage;
            var toolbar = Screen.Popups().Any() ? null : page?.ToolbarItems.FirstOrDefault(t => string.Equals(t.Text ?? Screen.Source(t.IconImageSource), key, StringComparison.OrdinalIgnoreCase));
            if (toolbar != null)
            {
                ((IMenuItemController)toolbar).Activate();
                return;
            }
            var e = Find(key, Tappable);
            if (e != null)
            {
                TapElement(e);
                return;
            }
            if (Screen.App.MainPage is Shell shell && !Screen.Popups().Any() && FlyoutEnabled() && TapFlyout(shell, key))
                return;
            var toggle = ToggleBeside(key) ?? Captioned(key);
            if (toggle != null)
            {
                TapElement(toggle);
                return;
            }
            Say("nothing to tap: " + key);
        }

        // The one switch or check box in the row of a label that holds the text: a tap on the
        // row's text toggles it.
        Element ToggleBeside(string key)
        {
            var labels = Visible().OfType<Label>().ToList();
            var candidates = labels.Where(l => string.Equals(Text(l), key, StringComparison.OrdinalIgnoreCase))
                .Concat(labels.Where(l => Text(l)?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0));
            foreach (var label in candidates)
            {
                for (var row = label.Parent; row != null && !(row is Page); row = row.Parent)
                {
                    var toggles = Visible(row).Where(e => e is Switch || e is CheckBox).ToList();
                    if (toggles.Count == 1)
                        return toggles[0];
                    if (toggles.Count > 1)
                        break;
                }
            }
            return null;
        }

        // A long press: the nearest view that holds a long-press command (TouchEffect) runs it.
        public void LongPress(string key)
        {
            for (var p = Find(key); p != null && !(p is Page); p = p.Parent)
            {
                var command = TouchEffect.GetLongPressCommand(p);
                if (command == null)
                    continue;
                var parameter = TouchEffect.GetLongPressCommandParameter(p);
                if (command.CanExecute(parameter))
                    command.Execute(parameter);
                return;
            }
            Say("nothing to press long: " + key);
        }

        bool Tappable(Element e)
        {
            if (e is Button || e is ImageButton || e is Switch || e is CheckBox || e is RadioButton || CustomTappable(e))
                return true;
            return e is Label || e is Image ? TapTarget(e) != null : e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        // The element whose tap gesture takes a tap on e (e itself or its nearest ancestor).
        static View TapTarget(Element e)
        {
            for (var p = e; p != null && !(p is Page); p = p.Parent)
                if (p is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return v;
            return null;
        }

        public void TapElement(Element e)
        {
            if (TapCustom(e))
                return;
            switch (e)
            {
                case Button b:
                    var bc = (IButtonController)b;
                    bc.SendPressed();
                    bc.SendReleased();
                    bc.SendClicked();
                    return;
                case ImageButton ib:
                    var ic = (IButtonController)ib;
                    ic.SendPressed();
                    ic.SendReleased();
                    ic.SendClicked();
                    return;
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return;
                case CheckBox cb:
                    cb.IsChecked = !cb.IsChecked;
                    return;
                case RadioButton rb:
                    rb.IsChecked = true;
                    return;
            }
            var target = TapTarget(e);
            if (target == null)
            {
                Say("not tappable: " + (Screen.Name(e) ?? Text(e)));
                return;
            }
            foreach (var g in target.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                g.SendTapped(target);
        }

        // Whether the page shown lets the user open the flyout (Shell.FlyoutBehavior on the page or
        // the shell items above it).
        bool FlyoutEnabled()
        {
            if (!(Screen.App.MainPage is Shell) || Screen.App.MainPage.Navigation.ModalStack.Count > 0)
                return false;
            for (Element e = Screen.CurrentPage; e != null; e = e.Parent)
                if (e.IsSet(Shell.FlyoutBehaviorProperty))
                    return Shell.GetFlyoutBehavior(e) == FlyoutBehavior.Flyout;
            return true;
        }

        bool TapFlyout(Shell shell, string key)
        {
            foreach (var item in shell.Items)
            {
                if (!string.Equals(item.Title, key, StringComparison.OrdinalIgnoreCase) || !item.FlyoutItemIsVisible)
                    continue;
                // A <MenuItem> in the flyout stands in Shell.Items as an internal MenuShellItem.
                if (item.GetType().GetProperty("MenuItem")?.GetValue(item) is MenuItem menu)
                    ((IMenuItemController)menu).Activate();
                else
                    shell.CurrentItem = item;
                shell.FlyoutIsPresented = false;
                return true;
            }
            var footer = Screen.FlyoutViews(shell).SelectMany(v => Visible(v)).FirstOrDefault(e => Tappable(e)
                && (string.Equals(Text(e), key, StringComparison.OrdinalIgnoreCase) || string.Equals(Screen.Name(e), key, StringComparison.OrdinalIgnoreCase)));
            if (footer == null)
                return false;
            TapElement(footer);
            return true;
        }

        Element TypeField(string key)
        {
            Func<Element, bool> typable = x => x is InputView || x is SearchBar || x is DatePicker || CustomTypable(x);
            return Find(key, typable) ?? InItem(key, typable) ?? AfterLabel(key, typable);
        }

        public void Type(string key, string text)
        {
            var e = TypeField(key);
            switch (e)
            {
                case null:
                    Say("no field: " + key);
                    return;
                case Entry en:
                    ((IElementController)en).SetValueFromRenderer(Entry.TextProperty, text);
                    en.SendCompleted();
                    return;
                case Editor ed:
                    ((IElementController)ed).SetValueFromRenderer(Editor.TextProperty, text);
                    ed.SendCompleted();
                    return;
                // The search runs as soon as the text is set, as if the search key had been
                // pressed, where on a phone the text can be typed and left without searching.
                case SearchBar sb:
                    ((IElementController)sb).SetValueFromRenderer(SearchBar.TextProperty, text);
                    ((ISearchBarController)sb).OnSearchButtonPressed();
                    return;
                case DatePicker dp:
                    // The date is read from the typed text in the invariant culture and set
                    // directly, unlike Android's date picker, which opens a calendar dialog on a
                    // tap and changes Date only when that dialog is confirmed.
                    if (DateTime.TryParse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var date))
                        ((IElementController)dp).SetValueFromRenderer(DatePicker.DateProperty, date);
                    else
                        Say("the field takes no such value: " + text);
                    return;
            }
            TypeCustom(e, text);
        }

        public void Pick(string key)
        {
            foreach (var list in Visible().Where(e => Screen.Items(e).Any()).Reverse().ToList())
            {
                foreach (var item in Screen.Items(list))
                {
                    var text = Screen.ItemText(list, item);
                    if (text.IndexOf(key, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    PickItem(list, item, Screen.ItemView(list, item));
                    return;
                }
            }
            // A layout filled from a list (BindableLayout) reads as a list too.
            foreach (var layout in Visible().OfType<Layout<View>>().Where(l => BindableLayout.GetItemsSource(l) != null).Reverse().ToList())
            {
                foreach (var view in layout.Children.Where(Screen.Visible).ToList())
                {
                    if (string.Join(" | ", Screen.Texts(view)).IndexOf(key, StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    PickItem(layout, view.BindingContext, view);
                    return;
                }
            }
            Say("no item: " + key);
        }

        void PickItem(Element list, object item, View view)
        {
            if (PickCustom(list, item, view))
                return;
            switch (list)
            {
                case ListView lv:
                    lv.SelectedItem = item;
                    var cell = view?.Parent as Cell;
                    lv.NotifyRowTapped(0, IndexOf(lv.ItemsSource, item), cell);
                    return;
                case SelectableItemsView sv:
                    if (sv.SelectionMode == SelectionMode.Multiple)
                    {
                        if (sv.SelectedItems.Contains(item))
                            sv.SelectedItems.Remove(item);
                        else
                            sv.SelectedItems.Add(item);
                    }
                    else
                    {
                        sv.SelectedItem = item;
                    }
                    break;
            }
            // The item's own tap: the first view inside it that takes a tap (a row's check box
            // when it shows one, as in multi-selection).
            var tappable = view == null ? null : Visible(view).FirstOrDefault(e => e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || e is Button || e is CheckBox);
            if (tappable != null && !(list is ListView))
                TapElement(tappable);
        }

        static int IndexOf(IEnumerable source, object item)
        {
            var i = 0;
            foreach (var x in source)
            {
                if (Equals(x, item))
                    return i;
                i++;
            }
            return -1;
        }

        Element SelectField(string key)
        {
            Func<Element, bool> selectable = x => x is Picker || CustomSelectable(x);
            return Find(key, selectable) ?? AfterLabel(key, selectable);
        }

        public void Select(string key, string itemText)
        {
            var e = SelectField(key);
            if (e is Picker p)
            {
                // The choice is made by setting SelectedIndex directly with no list dialog shown,
                // where on Android a tap on the picker opens a dialog and the index changes only
                // when an item in it is tapped.
                var index = p.Items.ToList().FindIndex(i => string.Equals(i, itemText, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                    index = p.Items.ToList().FindIndex(i => i.IndexOf(itemText, StringComparison.OrdinalIgnoreCase) >= 0);
                if (index < 0)
                    Say("no choice: " + itemText);
                else
                    p.SelectedIndex = index;
                return;
            }
            if (e == null || !SelectCustom(e, itemText))
                Say("nothing to select: " + key);
        }

        public void Back()
        {
            var popup = Screen.Popups().LastOrDefault();
            if (popup != null)
            {
                BackOnPopup(popup);
                return;
            }
            var main = Screen.App.MainPage;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
                return;
            }
            // When the first page does not take the back key, only a message is written and the
            // app keeps running on the same page, unlike Android, where the app would leave the
            // screen.
            if (!main.SendBackButtonPressed())
                Say("back at the first page: the app goes to the background");
        }

        // The back arrow of the title bar: the page's back button behaviour, else one page back.
        public void Up()
        {
            var behavior = Shell.GetBackButtonBehavior(Screen.CurrentPage);
            if (behavior?.Command == null)
                Shell.Current?.GoToAsync("..");
            else if (behavior.Command.CanExecute(behavior.CommandParameter))
                behavior.Command.Execute(behavior.CommandParameter);
        }

        void BackOnPopup(Page popup) => BackOnPopupMisc(popup);

        // Hooks for the parts of the phone that know the stand-in controls and devices:
        // DevicesMisc.cs (popups, devices) and DevExpress.cs (the DevExpress controls).
        partial void BackOnPopupMisc(Page popup);
        partial void TextDx(Element e, ref string text);
        partial void TappableDx(Element e, ref bool yes);
        partial void TapDx(Element e, ref bool done);
        partial void TypableDx(Element e, ref bool yes);
        partial void TypeDx(Element e, string text);
        partial void PickDx(Element list, object item, View view, ref bool done);
        partial void SelectableDx(Element e, ref bool yes);
        partial void SelectDx(Element e, string itemText, ref bool done);
        partial void DeviceMisc(string verb, string rest, ref bool done);
        partial void ScrollDx(ref bool done);

        string CustomText(Element e) { string t = null; TextDx(e, ref t); return t; }
        bool CustomTappable(Element e) { var y = false; TappableDx(e, ref y); return y; }
        bool TapCustom(Element e) { var d = false; TapDx(e, ref d); return d; }
        bool CustomTypable(Element e) { var y = false; TypableDx(e, ref y); return y; }
        void TypeCustom(Element e, string text) => TypeDx(e, text);
        bool PickCustom(Element list, object item, View view) { var d = false; PickDx(list, item, view, ref d); return d; }
        bool CustomSelectable(Element e) { var y = false; SelectableDx(e, ref y); return y; }
        bool SelectCustom(Element e, string itemText) { var d = false; SelectDx(e, itemText, ref d); return d; }
        bool Device(string verb, string rest) { var d = false; DeviceMisc(verb, rest, ref d); return d; }
    }
}
