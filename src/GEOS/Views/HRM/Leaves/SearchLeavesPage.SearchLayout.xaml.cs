/*
 * Builds the leaves search screen in code rather than markup, as a grid that stacks the main
 * content (header, filter bar, leaves list) under three filter popups. Every control binds by
 * property name to SearchLeavesViewModel with no explicit source, so the page's BindingContext
 * must be that view model for any binding to resolve. Visibility of the content and of each popup
 * is driven entirely by view-model booleans, so opening and closing popups happens through
 * commands and flags, not here.
 */
using GEOS.ViewModels.HRM.Leaves;
using Xamarin.Forms;

namespace GEOS.Views.HRM.Leaves
{
    public partial class SearchLeavesPage : ContentPage
    {
        /// <summary>
        /// Called to produce the page's root view; each call builds a fresh tree, but the two list
        /// fields are reused rather than recreated.
        /// </summary>
        private View CreateSearchLayout()
        {
            var content = new StackLayout
            {
                Children =
                {
                    CreateHeader(),
                    CreateFilterBar(),
                    CreateLeavesList()
                }
            };
            // Hides the whole main stack, header and filters included, until IsReady is true; the
            // popups are outside this stack and keep their own visibility bindings.
            content.SetBinding(IsVisibleProperty, nameof(SearchLeavesViewModel.IsReady));

            // No row or column is set, so all four children share the grid's single cell and later
            // children draw on top, letting a visible popup overlay the content.
            return new Grid
            {
                Children =
                {
                    content,
                    CreateStatusPopup(),
                    CreateTypesPopup(),
                    CreateAllDayEventPopup()
                }
            };
        }

        private View CreateHeader()
        {
            var headIcon = new Image();
            headIcon.SetBinding(Image.SourceProperty, nameof(SearchLeavesViewModel.HeadIconName));

            var impersonateLabel = new Label();
            impersonateLabel.SetBinding(IsVisibleProperty, nameof(SearchLeavesViewModel.IsImpersonate));
            impersonateLabel.SetBinding(Label.TextProperty, nameof(SearchLeavesViewModel.ImpersonateUser));

            // The header button only triggers CleanFilters; resetting the filter button colours
            // and lists is left to that command.
            var cleanFiltersButton = new Button();
            cleanFiltersButton.SetBinding(Button.CommandProperty, nameof(SearchLeavesViewModel.CleanFilters));

            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { headIcon, impersonateLabel, cleanFiltersButton }
            };
        }

        /// <summary>
        /// Each filter button gets its label plus three property names: its background colour, its
        /// text colour and the command that opens its popup or picker.
        /// </summary>
        private View CreateFilterBar()
        {
            return new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    CreateFilterButton("Status",
                        nameof(SearchLeavesViewModel.Status_BackGroundColor),
                        nameof(SearchLeavesViewModel.Status_TextColor),
                        nameof(SearchLeavesViewModel.SearchStatus)),
                    CreateFilterButton("Type",
                        nameof(SearchLeavesViewModel.Type_BackGroundColor),
                        nameof(SearchLeavesViewModel.Type_TextColor),
                        nameof(SearchLeavesViewModel.SearchType)),
                    CreateFilterButton("All day",
                        nameof(SearchLeavesViewModel.AllDayEvent_BackGroundColor),
                        nameof(SearchLeavesViewModel.AllDayEvent_TextColor),
                        nameof(SearchLeavesViewModel.SearchAllDayEvent)),
                    CreateFilterButton("Date",
                        nameof(SearchLeavesViewModel.Date_BackGroundColor),
                        nameof(SearchLeavesViewModel.Date_TextColor),
                        nameof(SearchLeavesViewModel.SearchDate))
                }
            };
        }

        /// <summary>
        /// The three paths are plain strings, so a misspelled name fails silently at runtime
        /// instead of at compile time; for example, the "Status" button binds to
        /// Status_BackGroundColor, Status_TextColor and SearchStatus.
        /// </summary>
        private static Button CreateFilterButton(string text, string backgroundColorPath, string textColorPath, string commandPath)
        {
            var button = new Button { Text = text };
            button.SetBinding(BackgroundColorProperty, backgroundColorPath);
            button.SetBinding(Button.TextColorProperty, textColorPath);
            button.SetBinding(Button.CommandProperty, commandPath);
            return button;
        }

        private View CreateLeavesList()
        {
            var leavesView = new CollectionView();
            // The count label is bound separately to LeavesCount, so it reflects whatever that
            // property reports, not the number of items in LeavesToDisplay.
            leavesView.SetBinding(ItemsView.ItemsSourceProperty, nameof(SearchLeavesViewModel.LeavesToDisplay));

            var countLabel = new Label();
            countLabel.SetBinding(Label.TextProperty, nameof(SearchLeavesViewModel.LeavesCount));

            return new StackLayout
            {
                Children = { countLabel, leavesView }
            };
        }

        private View CreateStatusPopup()
        {
            var closeButton = new Button();
            closeButton.SetBinding(Button.CommandProperty, nameof(SearchLeavesViewModel.ClosePop_Status));

            // statusList is a page field rather than a local, so it must be non-null before this
            // method runs or SetBinding throws NullReferenceException.
            statusList.SetBinding(ListView.ItemsSourceProperty, nameof(SearchLeavesViewModel.ListStatus));

            var applyButton = new Button();
            applyButton.SetBinding(Button.CommandProperty, nameof(SearchLeavesViewModel.Apply_Status));

            var popup = new StackLayout
            {
                Children = { closeButton, statusList, applyButton }
            };
            popup.SetBinding(IsVisibleProperty, nameof(SearchLeavesViewModel.Pop_Status));
            return popup;
        }

        private View CreateTypesPopup()
        {
            var closeButton = new Button();
            closeButton.SetBinding(Button.CommandProperty, nameof(SearchLeavesViewModel.ClosePop_Types));

            // Like statusList, typesList is a reused page field; binding it again replaces its
            // earlier ItemsSource binding.
            typesList.SetBinding(ListView.ItemsSourceProperty, nameof(SearchLeavesViewModel.ListTypes));

            var applyButton = new Button();
            applyButton.SetBinding(Button.CommandProperty, nameof(SearchLeavesViewModel.Appy_Types));

            var popup = new StackLayout
            {
                Children = { closeButton, typesList, applyButton }
            };
            popup.SetBinding(IsVisibleProperty, nameof(SearchLeavesViewModel.Pop_Types));
            return popup;
        }

        private View CreateAllDayEventPopup()
        {
            var closeButton = new Button();
            closeButton.SetBinding(Button.CommandProperty, nameof(SearchLeavesViewModel.ClosePop_AllDayEvent));

            // All three options share one group name, so checking one unchecks the others, and
            // TwoWay mode writes both the new true and the cleared false back to the view model.
            var yesOption = new RadioButton { GroupName = "AllDayEvent" };
            yesOption.SetBinding(RadioButton.IsCheckedProperty, nameof(SearchLeavesViewModel.AllDayValue_Yes), BindingMode.TwoWay);

            var noOption = new RadioButton { GroupName = "AllDayEvent" };
            noOption.SetBinding(RadioButton.IsCheckedProperty, nameof(SearchLeavesViewModel.AllDayValue_No), BindingMode.TwoWay);

            var bothOption = new RadioButton { GroupName = "AllDayEvent" };
            bothOption.SetBinding(RadioButton.IsCheckedProperty, nameof(SearchLeavesViewModel.AllDayValue_Both), BindingMode.TwoWay);

            var popup = new StackLayout
            {
                Children = { closeButton, yesOption, noOption, bothOption }
            };
            // Apply and close commands do not hide the popup directly; it disappears only when the
            // view model sets Pop_AllDayEvent to false.
            popup.SetBinding(IsVisibleProperty, nameof(SearchLeavesViewModel.Pop_AllDayEvent));
            return popup;
        }
    }
}
