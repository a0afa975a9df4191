/*
 * Builds, in code, the view for one leave row of the search list. It is a padded grid of four rows
 * and three columns: a status pill across the top, a colored type circle with an icon on the left,
 * the type name and time range in the middle, the date with an attachment icon and the total time
 * on the right, and a thin divider underneath. Each element binds to a property of the leave item
 * that becomes the row's binding context. A tap on the row calls a command on the enclosing search
 * view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using NORBEMEX.ViewModels.HRM.Leaves;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace NORBEMEX.Views.HRM.Leaves
{
    public partial class SearchLeavesPage : ContentPage
    {
        /// <summary>
		/// Description : Method to return a full leave container
		/// </summary>
		private object LoadDataTemplate()
        {
            // List template grid
            Grid content = new Grid
            {
                Padding = 4,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(15) },
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(24) },
                    new RowDefinition { Height = new GridLength(0.5) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(53, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                }
            };

            // Adding the tap gesture to the content
            var TapGestureRecognizer = new TapGestureRecognizer()
            {
                NumberOfTapsRequired = 1
            };
            // The row's binding context is the leave item, so this relative source walks up to the
            // nearest ancestor whose binding context is a SearchLeavesViewModel and binds to its
            // LeaveTapped command there instead of looking for it on the item.
            TapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("LeaveTapped", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(SearchLeavesViewModel))));
            // The "." path passes the whole bound leave item as the command parameter, so the
            // command receives the row that was tapped.
            TapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            content.GestureRecognizers.Add(TapGestureRecognizer);

            // Status
            var statusGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto } },
                HorizontalOptions = LayoutOptions.End
            };
            // With no row set, the status grid sits in row 0 and spans all three columns; together
            // with HorizontalOptions End, this pins the pill to the right edge of the full row
            // width.
            Grid.SetColumnSpan(statusGrid, 3);
            // Both the box and the label sit in the same single auto-width cell, so the box
            // stretches behind the label. A corner radius of 7 on a height of 15 rounds its ends
            // into a pill.
            BoxView statusCircle = new BoxView { HeightRequest = 15, CornerRadius = 7 };
            statusCircle.SetBinding(BoxView.BackgroundColorProperty, "StatusColorHTML");
            statusGrid.Children.Add(statusCircle);

            Label statusLabel = new Label {
                FontSize = 10, FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.NoWrap,
                Padding = new Thickness(20, 0, 20, 0), HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            statusLabel.SetBinding(Label.TextProperty, "StatusName");
            // The text color comes from the same status color through the application's
            // ColorContrastConverter resource. The as cast gives null if that resource is not an
            // IValueConverter.
            statusLabel.SetBinding(Label.TextColorProperty, new Binding("StatusColorHTML", BindingMode.Default, converter: App.Current.Resources["ColorContrastConverter"] as IValueConverter));

            // The label is added after the circle so that it draws on top of it.
            statusGrid.Children.Add(statusLabel);
            content.Children.Add(statusGrid);

            // Type icon and color
            var circleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 54, WidthRequest = 54
            };
            // The type circle fills rows 1 and 2 of the fixed-width first column.
            Grid.SetRowSpan(circleGrid, 2);
            Grid.SetRow(circleGrid, 1);
            Grid.SetColumn(circleGrid, 0);
            // A corner radius of 27 is half of the requested 54 size, which makes the box a
            // circle.
            BoxView typeCircle = new BoxView { CornerRadius = 27 };
            typeCircle.SetBinding(BoxView.BackgroundColorProperty, "TypeColorHTML");
            circleGrid.Children.Add(typeCircle);

            // A 46-unit image centered in the 54-unit circle leaves a 4-unit ring of the type
            // color visible around it.
            Image typeImage = new Image {
                Source = "hrm_leave.png", HeightRequest = 46, WidthRequest = 46,
                VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center
            };
            circleGrid.Children.Add(typeImage);
            content.Children.Add(circleGrid);

            // Leave type name
            Label typeLabel = new Label {
                TextColor = Color.DimGray, FontSize=16,
                FontAttributes = FontAttributes.Bold, LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(typeLabel, 1);
            Grid.SetRow(typeLabel, 1);
            typeLabel.SetBinding(Label.TextProperty, "TypeName");
            content.Children.Add(typeLabel);

            Label orderLabel = new Label { FontSize=16, TextColor=Color.DimGray, FontAttributes = FontAttributes.Bold };
            Grid.SetColumn(orderLabel, 1);
            Grid.SetRow(orderLabel, 1);
            orderLabel.SetBinding(Label.TextProperty, "TypeName");
            content.Children.Add(orderLabel);

            // Time range
            Label timeLabel = new Label { FontSize = 16, TextColor = Color.DimGray, LineBreakMode = LineBreakMode.TailTruncation };
            // The time range goes in row 2, directly below the type name in the middle column.
            Grid.SetColumn(timeLabel, 1);
            Grid.SetRow(timeLabel, 2);
            timeLabel.SetBinding(Label.TextProperty, "TimeRange");
            content.Children.Add(timeLabel);

            // Date 
            var detailsGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                Margin = new Thickness(0,0,-3.5,0)
            };
            // The date and attachment icon share the auto-width right column of row 1. The detail
            // grid's -3.5 right margin pulls them slightly into the row padding.
            Grid.SetRow(detailsGrid, 1);
            Grid.SetColumn(detailsGrid, 2);
            Label dateLabel = new Label { FontSize=14, FontAttributes = FontAttributes.Bold, TextColor=Color.DimGray, HorizontalOptions=LayoutOptions.End,
                                            VerticalTextAlignment = TextAlignment.Center};
            dateLabel.SetBinding(Label.TextProperty, "DateToDisplay");
            detailsGrid.Children.Add(dateLabel);

            // Attachment icon
            Image clocked_image_ = new Image { Source = "ic_attach", WidthRequest = 17, HeightRequest = 17 };
            Grid.SetColumn(clocked_image_, 1);
            // The attachment icon's visibility follows the item's HaveAttachment value.
            clocked_image_.SetBinding(IsVisibleProperty, "HaveAttachment");
            clocked_image_.Margin = new Thickness(-1.5, 0, 0, 0);
            detailsGrid.Children.Add(clocked_image_);

            content.Children.Add(detailsGrid);

            // Total time
            Label totalLabel = new Label { FontSize = 15, FontAttributes = FontAttributes.Bold, TextColor = Color.FromRgba(0,80,159,255),
                                            HorizontalOptions = LayoutOptions.End};
            // The total time goes in row 2 under the date and is right-aligned to match it.
            Grid.SetRow(totalLabel, 2);
            Grid.SetColumn(totalLabel, 2);
            totalLabel.SetBinding(Label.TextProperty, "TotalTime");
            content.Children.Add(totalLabel);

            // Horizontal line
            BoxView hr = new BoxView { BackgroundColor = Color.LightGray,
                CornerRadius = 10,
                Margin = new Thickness(-10, 0, -10, 0)};
            // Row 3 is 0.5 units high, so this box renders as a hairline across all columns. Its
            // -10 horizontal margins stretch it past the grid's padding of 4.
            Grid.SetRow(hr, 3);
            Grid.SetColumnSpan(hr, 3);
            content.Children.Add(hr);

            // The finished grid is returned typed as object.
            return content;
        }
    }
}
