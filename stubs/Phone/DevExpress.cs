// Stand-in for the Android phone: how the user sees and touches the DevExpress controls (their
// stand-ins in stubs/DevExpress.XamarinForms.*): an editor is one line with its label and value,
// a grid or collection view lists its items, a grid row is picked by a double tap, a month view
// is swiped to a month by typing a date into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.XamarinForms.CollectionView;
using DevExpress.XamarinForms.DataGrid;
using DevExpress.XamarinForms.Editors;
using DevExpress.XamarinForms.Scheduler;
using Xamarin.Forms;

namespace Phone
{
    public partial class Screen
    {
        partial void DescribeDx(Element e, ref string line)
        {
            switch (e)
            {
                case EditBase edit:
                    var kind = edit is ComboBoxEdit ? "combo" : edit is DateEdit ? "date" : edit is TimeEdit ? "time"
                        : edit is NumericEdit ? "number" : edit is PasswordEdit ? "password" : edit is AutoCompleteEdit ? "search" : "edit";
                    var value = edit is PasswordEdit && !string.IsNullOrEmpty(edit.DisplayText) ? new string('*', edit.DisplayText.Length) : edit.DisplayText;
                    if (edit is ComboBoxEdit shown && shown.SelectedItem != null)
                        value = ItemShown(shown, shown.SelectedItem, true);
                    var label = edit.LabelText ?? edit.PlaceholderText;
                    line = "[" + kind + NameSuffix(edit) + "] " + (string.IsNullOrEmpty(label) ? "" : label + ": ") + value
                        + (edit.HasError ? "  (!" + (string.IsNullOrEmpty(edit.ErrorText) ? "" : " " + edit.ErrorText) + ")" : "");
                    break;
                case DataGridView grid:
                    line = "[grid" + NameSuffix(grid) + "] " + string.Join(" | ", grid.Columns.Where(c => !c.IsGrouped).Select(c => c.Caption ?? c.FieldName));
                    break;
                case DXCollectionView list:
                    line = "[list" + NameSuffix(list) + "]";
                    break;
            }
        }

        // An item of a combo as it shows: through its template (the drop-down's item template;
        // for the selected item, the template the combo applies to it), else its display member.
        public string ItemShown(ItemsEditBase edit, object item, bool selected = false)
        {
            var combo = edit as ComboBoxEdit;
            var shownTemplate = !selected ? edit.ItemTemplate
                : combo?.SelectedItemTemplate ?? (combo != null && combo.ApplyItemTemplateToSelectedItem ? edit.ItemTemplate : null);
            if (shownTemplate == null)
                return edit.GetItemDisplayText(item);
            var template = shownTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, edit) : shownTemplate;
            if (!(template.CreateContent() is View view))
                return edit.GetItemDisplayText(item);
            view.BindingContext = item;
            return string.Join(" ", Texts(view));
        }

        partial void ChildrenDx(Element e, ref IEnumerable<Element> children)
        {
            if (e is DataGridView || e is DXCollectionView || e is EditBase && !(e is AutoCompleteEdit))
                children = Enumerable.Empty<Element>();
        }

        partial void ItemsDx(Element e, ref IEnumerable items)
        {
            if (e is DataGridView grid)
                items = grid.ItemsSource as IEnumerable;
            else if (e is DXCollectionView list)
                items = list.ItemsSource as IEnumerable;
        }

        // A collection view builds its own item views: the phone shows those.
        partial void ItemViewDx(Element e, object item, ref View view)
        {
            if (e is DXCollectionView list && list.Content is Layout<View> layout)
                view = layout.Children.FirstOrDefault(v => ReferenceEquals(v.BindingContext, item));
            else if (e is DataGridView grid && grid.Content is Layout<View> rows)
                view = rows.Children.FirstOrDefault(v => ReferenceEquals(v.BindingContext, item));
        }

        // A grid row reads as its cells' texts.
        partial void ItemTextsDx(Element e, object item, ref IEnumerable<string> texts)
        {
            if (e is DataGridView grid && grid.ItemsSource is IEnumerable source)
            {
                var handle = source.Cast<object>().ToList().IndexOf(item);
                texts = grid.Columns.Where(c => !c.IsGrouped).Select(c => grid.GetCellDisplayText(handle, c.FieldName)).ToList();
            }
        }
    }

    public partial class Driver
    {
        partial void TextDx(Element e, ref string text)
        {
            // An editor without a label or placeholder goes by the value it shows.
            if (e is EditBase edit)
                text = edit.LabelText ?? edit.PlaceholderText
                    ?? (edit is ComboBoxEdit combo && combo.SelectedItem != null ? Screen.ItemShown(combo, combo.SelectedItem, true) : edit.DisplayText);
        }

        partial void TappableDx(Element e, ref bool yes)
        {
            yes = e is EditBase edit && EndIcon(edit) != null;
        }

        // Tapping an editor's name taps its end icon.
        partial void TapDx(Element e, ref bool done)
        {
            if (e is EditBase edit && EndIcon(edit) is ImageButton icon)
            {
                ((IButtonController)icon).SendClicked();
                done = true;
            }
        }

        static ImageButton EndIcon(EditBase edit) =>
            Descendants(edit).OfType<ImageButton>().FirstOrDefault(b => b.AutomationId == "EndIcon" && b.IsVisible);

        static IEnumerable<Element> Descendants(Element e) =>
            ((IElementController)e).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        partial void TypableDx(Element e, ref bool yes)
        {
            yes = e is TextEditBase || e is AutoCompleteEdit || e is NumericEdit || e is DateEdit || e is TimeEdit || e is MonthView;
        }

        partial void TypeDx(Element e, string text)
        {
            switch (e)
            {
                case TextEditBase edit:
                    edit.Text = text;
                    break;
                case AutoCompleteEdit auto:
                    auto.Text = text;
                    break;
                case NumericEdit number:
                    if (Value(text, s => decimal.Parse(s, CultureInfo.InvariantCulture), out var amount))
                        number.Value = amount;
                    break;
                case DateEdit date:
                    if (Value(text, s => DateTime.Parse(s, CultureInfo.InvariantCulture), out var day))
                        date.Date = day;
                    break;
                // The user swipes the month view to the month of the date.
                case MonthView month:
                    if (Value(text, s => DateTime.Parse(s, CultureInfo.InvariantCulture), out var start) && start != null)
                        month.Start = start.Value;
                    break;
                case TimeEdit time:
                    if (Value(text, s => DateTime.Today.Add(TimeSpan.Parse(s, CultureInfo.InvariantCulture)), out var clock))
                        time.Time = clock;
                    break;
            }
        }

        // The value typed (none when the text is empty); a text the field cannot take is said.
        static bool Value<T>(string text, Func<string, T> parse, out T? value) where T : struct
        {
            value = null;
            try
            {
                if (!string.IsNullOrEmpty(text))
                    value = parse(text);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                Say("the field takes no such value: " + text);
                return false;
            }
        }

        // A grid row is touched where one of its cells takes a tap (a link, an icon), else it is
        // opened by a double tap on its first cell.
        partial void PickDx(Element list, object item, View view, ref bool done)
        {
            if (list is DataGridView grid && grid.ItemsSource is IEnumerable source)
            {
                var cell = view == null ? null : Visible(view).OfType<View>().FirstOrDefault(v => v != view && Screen.TakesTap(v));
                if (cell != null)
                {
                    foreach (var tap in cell.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == 1).ToList())
                        tap.SendTapped(cell);
                }
                else
                    grid.DoubleTapCell(source.Cast<object>().ToList().IndexOf(item), grid.Columns.FirstOrDefault(c => !c.IsGrouped)?.FieldName);
                done = true;
            }
        }

        // A collection view at its end asks for more items while it may load more.
        partial void ScrollDx(ref bool done)
        {
            // Every visible collection view with load-more enabled is asked for more items in the
            // same scroll, and nothing here checks how far it has been scrolled; on a real phone,
            // a list asks for more only when the user scrolls it to its end.
            foreach (var list in Visible().OfType<DXCollectionView>().Where(l => l.IsLoadMoreEnabled).ToList())
            {
                list.LoadMore();
                done = true;
            }
        }

        partial void SelectableDx(Element e, ref bool yes)
        {
            yes = e is ItemsEditBase || e is ChipGroup;
        }

        partial void SelectDx(Element e, string itemText, ref bool done)
        {
            switch (e)
            {
                case ComboBoxEdit combo:
                    var item = Match(combo.ItemsSource, i => Screen.ItemShown(combo, i), itemText);
                    if (item != null)
                    {
                        combo.SelectedItem = item;
                        done = true;
                    }
                    break;
                case AutoCompleteEdit auto:
                    var suggestion = Match(auto.ItemsSource, auto.GetItemDisplayText, itemText);
                    if (suggestion != null)
                    {
                        auto.SelectSuggestion(suggestion);
                        done = true;
                    }
                    break;
                case ChipGroup chips:
                    var chip = Match(chips.ItemsSource, i => DevExpressText(i, chips.DisplayMember), itemText);
                    if (chip != null)
                    {
                        chips.TapChip(chip);
                        done = true;
                    }
                    break;
            }
        }

        static object Match(IEnumerable items, Func<object, string> text, string wanted)
        {
            var all = items?.Cast<object>().ToList() ?? new List<object>();
            return all.FirstOrDefault(i => string.Equals(text(i), wanted, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(i => text(i)?.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        static string DevExpressText(object item, string member) =>
            string.IsNullOrEmpty(member) ? item?.ToString() : item?.GetType().GetProperty(member)?.GetValue(item)?.ToString();
    }
}
