/*
 * Builds the on-screen layout for one comment row: a Grid of three columns and three rows holding
 * a round avatar (a colored circle under the creator's cached photo), the creator's name, a date,
 * and a rounded bubble containing the comment text. The row's text and photo come from bindings to
 * a CommentToDisplay item, which is the row's binding context. A long press on the row runs
 * LongPressCommand, found on the nearest ancestor whose binding context is a
 * View_Comments_ViewModel, and passes that item as the parameter. Three StaticResource values (the
 * color "Primary" twice and the font size "fontBoxes") are resolved once, while the row is built.
 * Their lookup walks outward from the row's elements into parentValues, so that field must be set
 * before LoadDataTemplate is called.
 */
namespace GEOS.Views.TSM.Services.DrawerViews {
    using System;
    using System.ComponentModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class View_Job_Comments : global::Xamarin.Forms.ContentView, System.ComponentModel.INotifyPropertyChanged {
        private sealed partial class CommentItemTemplate {
            /// <summary>
            /// Chain of objects that enclose the row, innermost first. Each resource lookup below
            /// copies it after the row's own elements so the search can continue outward past the
            /// row. It must be non-null before LoadDataTemplate runs, because its Length is read
            /// unconditionally.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Creates a complete, independent set of views on every call and returns the root Grid
            /// typed as object. Objects are created first, then configured and added to their
            /// parents. Within a Grid cell, a child added later draws over one added earlier, so
            /// the add order below decides what sits on top.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Used twice: as the diagnostics subject here, and later as the AncestorType that
                // locates the command's source.
                var viewModelType = typeof(global::GEOS.ViewModels.TSM.Services.View_Comments_ViewModel);
                // Each RegisterSourceInfo call ties an object to a line and column of the markup
                // file for diagnostic tooling; layout and bindings don't depend on these calls.
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(viewModelType, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 107, 29);
                // Supplies the relative source for the long-press command binding; it gets its
                // ancestor type further down.
                var relativeSource = new global::Xamarin.Forms.Xaml.RelativeSourceExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(relativeSource, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 107, 29);
                // Path-based binding, resolved by name at run time, because its source is the
                // ancestor's view model and not the row item.
                var longPressCommandBinding = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(longPressCommandBinding, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 107, 29);
                // Binds to the row item itself, so the command knows which comment was pressed.
                var longPressParameterBinding = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(longPressParameterBinding, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 108, 29);
                // Looks up the avatar circle's fill color by key.
                var avatarColorResource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(avatarColorResource, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 111, 68);
                // Circle drawn behind the photo; it shows wherever the photo is absent, still
                // loading or letterboxed.
                var avatarBackground = new global::Xamarin.Forms.BoxView();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(avatarBackground, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 111, 42);
                var creatorPhotoBinding = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(creatorPhotoBinding, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 112, 57);
                // Cached image control that shows the creator's photo over the circle.
                var creatorPhoto = new global::FFImageLoading.Forms.CachedImage();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(creatorPhoto, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 112, 42);
                var avatarGrid = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(avatarGrid, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 110, 38);
                var creatorNameBinding = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(creatorNameBinding, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 117, 60);
                var creatorNameFontResource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(creatorNameFontResource, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 117, 89);
                var creatorNameColorResource = new global::Xamarin.Forms.Xaml.StaticResourceExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(creatorNameColorResource, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 117, 127);
                var creatorNameLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(creatorNameLabel, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 117, 38);
                var dateBinding = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(dateBinding, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 119, 60);
                var dateLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(dateLabel, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 119, 38);
                // Plain rounded box that forms the speech-bubble background; it has no content of
                // its own and takes the size of the cell it shares with commentLabel.
                var commentBubble = new global::Xamarin.Forms.BoxView();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(commentBubble, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 121, 38);
                var commentBinding = new global::Xamarin.Forms.Xaml.BindingExtension();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(commentBinding, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 125, 34);
                var commentLabel = new global::Xamarin.Forms.Label();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(commentLabel, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 124, 38);
                // Root of the row. Every element below is added to it, directly or through
                // avatarGrid.
                var main = new global::Xamarin.Forms.Grid();
                global::Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(main, new global::System.Uri("Views\\TSM\\Services\\DrawerViews\\View_Job_Comments.xaml" + ";assembly=" + "GEOS", global::System.UriKind.RelativeOrAbsolute), 106, 34);
                // The name scope is attached to the root and passed to every value-target provider
                // below, so name references made while resolving resources stay inside this row.
                var nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(main, nameScope);
                // Column 0 is a fixed 28 units for the avatar, column 2 takes the date's natural
                // width, and column 1 takes what is left. For example, a 300-wide row with a
                // 60-wide date leaves 300 - 28 - 60 = 212 for column 1, less any column spacing.
                main.SetValue(global::Xamarin.Forms.Grid.ColumnDefinitionsProperty, new global::Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("28, *, auto"));
                // Row 0 holds the name and date, row 1 sizes itself to the comment bubble, and row
                // 2 is a fixed 2.5-unit strip that no child occupies, so it only adds space under
                // the bubble.
                main.SetValue(global::Xamarin.Forms.Grid.RowDefinitionsProperty, new global::Xamarin.Forms.RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, auto, 2.5"));
                // With zero row spacing, the empty 2.5-unit row is the only vertical gap inside
                // the row.
                main.SetValue(global::Xamarin.Forms.Grid.RowSpacingProperty, 0.0);
                // Because the ancestor type is a view model rather than a visual element, the
                // relative source matches the first ancestor whose binding context is of that
                // type, not an ancestor view.
                relativeSource.AncestorType = viewModelType;
                // No service provider is needed here; the extension only needs the ancestor type
                // set above.
                var ancestorSource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.RelativeBindingSource>) relativeSource).ProvideValue(null);
                longPressCommandBinding.Source = ancestorSource;
                longPressCommandBinding.Path = "LongPressCommand";
                var longPressCommand = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>) longPressCommandBinding).ProvideValue(null);
                // The command is set through the toolkit's TouchEffect attached property on the
                // root, so a long press anywhere on the row triggers it.
                main.SetBinding(global::Xamarin.CommunityToolkit.Effects.TouchEffect.LongPressCommandProperty, longPressCommand);
                longPressParameterBinding.Path = ".";
                // The getter returns the item unchanged and always reports success. It has no
                // setter and no property-change handlers, so the parameter changes only when the
                // row's binding context is replaced.
                longPressParameterBinding.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::GEOS.Models.CommentToDisplay, global::GEOS.Models.CommentToDisplay>((global::GEOS.Models.CommentToDisplay s) => new global::System.ValueTuple<global::GEOS.Models.CommentToDisplay, bool>(s, true), null, null);
                var longPressParameter = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>) longPressParameterBinding).ProvideValue(null);
                main.SetBinding(global::Xamarin.CommunityToolkit.Effects.TouchEffect.LongPressCommandParameterProperty, longPressParameter);
                // The avatar spans rows 0 and 1 and is pinned to the top, so it lines up with the
                // name line even when a long comment makes row 1 tall.
                avatarGrid.SetValue(global::Xamarin.Forms.Grid.RowSpanProperty, 2);
                // Start alignment keeps the avatar from stretching down through the tall rows.
                avatarGrid.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Start);
                // A height of 28 matches the fixed 28-wide column 0, which makes the avatar cell
                // square.
                avatarGrid.SetValue(global::Xamarin.Forms.VisualElement.HeightRequestProperty, 28.0);
                // A radius of 14, half of the 28-unit side, rounds the square box into a circle.
                avatarBackground.SetValue(global::Xamarin.Forms.BoxView.CornerRadiusProperty, new global::Xamarin.Forms.CornerRadiusTypeConverter().ConvertFromInvariantString("14"));
                avatarColorResource.Key = "Primary";
                // Resolving a StaticResource needs a service provider that reports the target
                // object and property, the chain of parents to search, the XML namespace prefixes,
                // and the markup position for error reports.
                var avatarColorProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                // Three extra slots hold the row's own elements, innermost first (box, avatar
                // grid, root), ahead of the copied outer chain. The lookup walks this array in
                // order, so the key is searched in the nearest element's resources first.
                var avatarParents = new object[parentValues.Length + 3];
                global::System.Array.Copy(parentValues, 0, avatarParents, 3, parentValues.Length);
                avatarParents[0] = avatarBackground;
                avatarParents[1] = avatarGrid;
                avatarParents[2] = main;
                // The target property is BackgroundColor, and the name scope created for this row
                // is passed along.
                var avatarColorTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(avatarParents, global::Xamarin.Forms.VisualElement.BackgroundColorProperty, nameScope);
                avatarColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), avatarColorTarget);
                avatarColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), avatarColorTarget);
                // These prefixes mirror those declared in the markup, so type names used by the
                // extension resolve the same way they do there.
                var avatarColorNamespaces = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                avatarColorNamespaces.Add("", "http://xamarin.com/schemas/2014/forms");
                avatarColorNamespaces.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                avatarColorNamespaces.Add("xct", "http://xamarin.com/schemas/2020/toolkit");
                avatarColorNamespaces.Add("globalModels", "clr-namespace:GEOS.Models");
                avatarColorNamespaces.Add("ff", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                avatarColorNamespaces.Add("dxe", "http://schemas.devexpress.com/xamarin/2014/forms/editors");
                avatarColorNamespaces.Add("dxn", "http://schemas.devexpress.com/xamarin/2014/forms/navigation");
                avatarColorNamespaces.Add("viewmodel", "clr-namespace:GEOS.ViewModels.TSM.Services");
                avatarColorNamespaces.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
                avatarColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(avatarColorNamespaces, global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(View_Job_Comments.CommentItemTemplate)).Assembly));
                // The recorded position is reported in the error raised if the "Primary" key can't
                // be found.
                avatarColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(111, 68)));
                // Resolved once here, so later changes to the resource do not reach existing rows.
                var avatarColor = ((global::Xamarin.Forms.Xaml.IMarkupExtension) avatarColorResource).ProvideValue(avatarColorProvider);
                // The resource must hold a Color; any other value type fails this cast.
                avatarBackground.BackgroundColor = (global::Xamarin.Forms.Color) avatarColor;
                // The background is added before the photo so the photo draws on top of the
                // circle.
                avatarGrid.Children.Add(avatarBackground);
                creatorPhotoBinding.Path = "CreatorPhoto";
                // For a non-null item the getter returns its CreatorPhoto and reports success. A
                // null item yields the default tuple, with the flag false, so no value is
                // produced. The setter ignores a null item, and the handler entry re-reads the
                // photo when the item raises a change for CreatorPhoto.
                creatorPhotoBinding.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::GEOS.Models.CommentToDisplay, global::Xamarin.Forms.ImageSource>((global::GEOS.Models.CommentToDisplay s) => s != null ? new global::System.ValueTuple<global::Xamarin.Forms.ImageSource, bool>(s.CreatorPhoto, true) : default(global::System.ValueTuple<global::Xamarin.Forms.ImageSource, bool>), (global::GEOS.Models.CommentToDisplay s, global::Xamarin.Forms.ImageSource v) => {if (s != null) s.CreatorPhoto = v;}, new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, global::System.Object>, System.String>[] { new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, object>, string>(s => s, "CreatorPhoto") });
                var creatorPhotoSource = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>) creatorPhotoBinding).ProvideValue(null);
                creatorPhoto.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, creatorPhotoSource);
                // The placeholder image is shown while the bound photo loads.
                creatorPhoto.SetValue(global::FFImageLoading.Forms.CachedImage.LoadingPlaceholderProperty, new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_userDefault.png"));
                // AspectFit scales the whole photo to fit inside the 28-unit avatar cell without
                // cropping.
                creatorPhoto.SetValue(global::FFImageLoading.Forms.CachedImage.AspectProperty, global::Xamarin.Forms.Aspect.AspectFit);
                avatarGrid.Children.Add(creatorPhoto);
                main.Children.Add(avatarGrid);
                // The name goes in the flexible column 1 of row 0, next to the avatar.
                creatorNameLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                creatorNameBinding.Path = "CreatorName";
                // Same pattern as the photo binding: a null item produces no value, and a change
                // to CreatorName on the item refreshes the label.
                creatorNameBinding.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::GEOS.Models.CommentToDisplay, System.String>((global::GEOS.Models.CommentToDisplay s) => s != null ? new global::System.ValueTuple<System.String, bool>(s.CreatorName, true) : default(global::System.ValueTuple<System.String, bool>), (global::GEOS.Models.CommentToDisplay s, System.String v) => {if (s != null) s.CreatorName = v;}, new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, global::System.Object>, System.String>[] { new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, object>, string>(s => s, "CreatorName") });
                var creatorNameText = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>) creatorNameBinding).ProvideValue(null);
                creatorNameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, creatorNameText);
                // Looks up the name label's font size by key.
                creatorNameFontResource.Key = "fontBoxes";
                var fontSizeProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                // Two extra slots, because the label sits directly in the root: the chain is
                // label, root, then the outer parents.
                var fontSizeParents = new object[parentValues.Length + 2];
                global::System.Array.Copy(parentValues, 0, fontSizeParents, 2, parentValues.Length);
                fontSizeParents[0] = creatorNameLabel;
                fontSizeParents[1] = main;
                var fontSizeTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(fontSizeParents, global::Xamarin.Forms.Label.FontSizeProperty, nameScope);
                fontSizeProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), fontSizeTarget);
                fontSizeProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), fontSizeTarget);
                var fontSizeNamespaces = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                fontSizeNamespaces.Add("", "http://xamarin.com/schemas/2014/forms");
                fontSizeNamespaces.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                fontSizeNamespaces.Add("xct", "http://xamarin.com/schemas/2020/toolkit");
                fontSizeNamespaces.Add("globalModels", "clr-namespace:GEOS.Models");
                fontSizeNamespaces.Add("ff", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                fontSizeNamespaces.Add("dxe", "http://schemas.devexpress.com/xamarin/2014/forms/editors");
                fontSizeNamespaces.Add("dxn", "http://schemas.devexpress.com/xamarin/2014/forms/navigation");
                fontSizeNamespaces.Add("viewmodel", "clr-namespace:GEOS.ViewModels.TSM.Services");
                fontSizeNamespaces.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
                fontSizeProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(fontSizeNamespaces, global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(View_Job_Comments.CommentItemTemplate)).Assembly));
                fontSizeProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(117, 89)));
                var fontSize = ((global::Xamarin.Forms.Xaml.IMarkupExtension) creatorNameFontResource).ProvideValue(fontSizeProvider);
                // The resource must hold a double, because a boxed value of any other numeric type
                // fails this unboxing cast.
                creatorNameLabel.FontSize = (double) fontSize;
                // The same "Primary" key as the avatar circle, resolved again, this time for the
                // label's TextColor.
                creatorNameColorResource.Key = "Primary";
                var textColorProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
                // The same two-slot chain as the font-size lookup, because the target is the same
                // label.
                var textColorParents = new object[parentValues.Length + 2];
                global::System.Array.Copy(parentValues, 0, textColorParents, 2, parentValues.Length);
                textColorParents[0] = creatorNameLabel;
                textColorParents[1] = main;
                var textColorTarget = new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(textColorParents, global::Xamarin.Forms.Label.TextColorProperty, nameScope);
                textColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), textColorTarget);
                textColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IReferenceProvider), textColorTarget);
                var textColorNamespaces = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
                textColorNamespaces.Add("", "http://xamarin.com/schemas/2014/forms");
                textColorNamespaces.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
                textColorNamespaces.Add("xct", "http://xamarin.com/schemas/2020/toolkit");
                textColorNamespaces.Add("globalModels", "clr-namespace:GEOS.Models");
                textColorNamespaces.Add("ff", "clr-namespace:FFImageLoading.Forms;assembly=FFImageLoading.Forms");
                textColorNamespaces.Add("dxe", "http://schemas.devexpress.com/xamarin/2014/forms/editors");
                textColorNamespaces.Add("dxn", "http://schemas.devexpress.com/xamarin/2014/forms/navigation");
                textColorNamespaces.Add("viewmodel", "clr-namespace:GEOS.ViewModels.TSM.Services");
                textColorNamespaces.Add("ios", "clr-namespace:Xamarin.Forms.PlatformConfiguration.iOSSpecific;assembly=Xamarin.Forms.Core");
                textColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(textColorNamespaces, global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(View_Job_Comments.CommentItemTemplate)).Assembly));
                textColorProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(117, 127)));
                var textColor = ((global::Xamarin.Forms.Xaml.IMarkupExtension) creatorNameColorResource).ProvideValue(textColorProvider);
                // As with the avatar, the resource must be a Color, and it is fixed at load time.
                creatorNameLabel.TextColor = (global::Xamarin.Forms.Color) textColor;
                main.Children.Add(creatorNameLabel);
                // Column 2 is auto-sized, so the date takes exactly its text width at the right
                // end of row 0.
                dateLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
                dateBinding.Path = "DateToDisplay";
                // Unlike the name binding, this getter always reports success, so a null item sets
                // the label's text to null instead of producing no value. The setter and change
                // handler follow the same pattern as the name binding.
                dateBinding.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::GEOS.Models.CommentToDisplay, System.String>((global::GEOS.Models.CommentToDisplay s) => new global::System.ValueTuple<System.String, bool>(s?.DateToDisplay, true), (global::GEOS.Models.CommentToDisplay s, System.String v) => {if (s != null) s.DateToDisplay = v;}, new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, global::System.Object>, System.String>[] { new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, object>, string>(s => s, "DateToDisplay") });;
                var dateText = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>) dateBinding).ProvideValue(null);
                dateLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, dateText);
                // A fixed gray that comes from no resource, so changing "Primary" leaves the
                // date's color unchanged.
                dateLabel.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Gray);
                // The date is centered vertically on row 0, beside the name.
                dateLabel.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.Center);
                main.Children.Add(dateLabel);
                // A fixed opaque fill with equal red, green and blue components, set directly
                // rather than through a resource.
                commentBubble.SetValue(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new global::Xamarin.Forms.Color(0.9411764740943909, 0.9411764740943909, 0.9411764740943909, 1d));
                commentBubble.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                // The bubble spans columns 1 and 2 in row 1, so it runs from beside the avatar to
                // the row's right edge, under both the name and the date.
                commentBubble.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
                commentBubble.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                // The four values are top-left, top-right, bottom-left and bottom-right. The
                // top-left corner stays square, next to the avatar, and the other three corners
                // are rounded by 17.5.
                commentBubble.SetValue(global::Xamarin.Forms.BoxView.CornerRadiusProperty, new global::Xamarin.Forms.CornerRadiusTypeConverter().ConvertFromInvariantString("0,17.5,17.5,17.5"));
                // The bubble must be added before commentLabel, because both share the same cell
                // and the one added later draws on top.
                main.Children.Add(commentBubble);
                // The padding order is left, top, right, bottom: 10 and 5 above, 10 and 6 below,
                // which keeps the text off the bubble's edges. Since row 1 is auto-sized, the
                // bubble's height follows the label's height plus this padding.
                commentLabel.SetValue(global::Xamarin.Forms.Label.PaddingProperty, new global::Xamarin.Forms.Thickness(10, 5, 10, 6));
                commentLabel.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                // Placed in exactly the same cell and span as the bubble, so the text lies on top
                // of it.
                commentLabel.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
                commentLabel.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
                commentBinding.Path = "Comment";
                // As with the date, a null item yields null text; a change to Comment on the item
                // refreshes the label.
                commentBinding.TypedBinding = new global::Xamarin.Forms.Internals.TypedBinding<global::GEOS.Models.CommentToDisplay, System.String>((global::GEOS.Models.CommentToDisplay s) => new global::System.ValueTuple<System.String, bool>(s?.Comment, true), (global::GEOS.Models.CommentToDisplay s, System.String v) => {if (s != null) s.Comment = v;}, new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, global::System.Object>, System.String>[] { new global::System.Tuple<global::System.Func<global::GEOS.Models.CommentToDisplay, object>, string>(s => s, "Comment") });;
                var commentText = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>) commentBinding).ProvideValue(null);
                commentLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, commentText);
                // CharacterWrap breaks lines at any character, so a long unbroken word wraps
                // within columns 1 and 2 instead of running past them.
                commentLabel.SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, global::Xamarin.Forms.LineBreakMode.CharacterWrap);
                main.Children.Add(commentLabel);
                // Returns the fully assembled root, with its bindings in place, for use as the
                // row's content.
                return main;
            }
        }
    }
}
