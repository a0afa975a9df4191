/*
 * Backs the edit-report page with a field for its TextEdit named orderText, a loader that builds
 * the page from its XAML, and a set of static accessors over TSM_EditReportViewModel. The
 * accessors come in groups, one group per view-model property: a getter that returns the value
 * paired with a validity flag, usually a setter that writes a value back, and a third function
 * that hands back the view model itself. Every accessor tolerates a null view model: getters then
 * report valid as false, and setters do nothing. No accessor keeps state; each reads or writes
 * only the view model passed to it. Warning 1591, about public members without XML documentation,
 * is silenced for the whole file.
 */
#pragma warning disable 1591

namespace GEOS.Views.TSM.Reports {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.CodeDom.Compiler;
    using global::System.Diagnostics;
    using global::System.Drawing;
    using global::System.Linq;
    using global::System.Net;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.RegularExpressions;
    using global::System.Windows.Input;
    using global::System.Xml.Serialization;
    using global::DevExpress.XamarinForms.CollectionView;
    using global::DevExpress.XamarinForms.Editors;
    using global::DevExpress.XamarinForms.Grid;
    using global::DevExpress.XamarinForms.Navigation;
    using global::DevExpress.XamarinForms.Scheduler;
    using global::FFImageLoading.Forms;
    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\TSM\\Reports\\TSM_EditReportPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class TSM_EditReportPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// orderText holds the TextEdit looked up by name in InitializeComponent and stays null
        /// until that method has run.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::DevExpress.XamarinForms.Editors.TextEdit orderText;
        
        /// <summary>
        /// The order of the two steps matters: LoadFromXaml builds the element tree and its name
        /// scope from the page's XAML, and only afterwards can FindByName locate "orderText" in it,
        /// so swapping them would leave nothing to find.
        /// </summary>
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(TSM_EditReportPage));
            orderText = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::DevExpress.XamarinForms.Editors.TextEdit>(this, "orderText");
        }

        /// <summary>
        /// Pattern shared by every tuple getter below: the second element tells whether the view
        /// model existed, which separates a missing source from a property that is itself null. A
        /// null root returns (null, false); a root whose Title is null returns (null, true).
        /// </summary>
        private static (string value, bool valid) get_Title_B(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.Title, __item != null);
        }

        /// <summary>
        /// Setter paired with get_Title_B; a null root makes the assignment a no-op instead of
        /// throwing, matching the getter's false flag.
        /// </summary>
        private static void set_Title_C(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.Title = value;
        }

        /// <summary>
        /// Returns its argument unchanged; like the third accessor of every group, it yields the
        /// object that owns the property, not the property's value.
        /// </summary>
        private static object get_Title_D(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// ICommand getter with no matching setter, so BackButtonPressed can only be read from the
        /// view model, never written through these accessors.
        /// </summary>
        private static (global::System.Windows.Input.ICommand value, bool valid) get_BackButtonPressed_E(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.BackButtonPressed, __item != null);
        }

        private static object get_BackButtonPressed_F(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Because bool cannot hold null, ?? default(bool) substitutes false when root is null: the
        /// result is then (false, false), whereas a live view model with IsVisible false gives
        /// (false, true), so only the flag tells the two apart.
        /// </summary>
        private static (bool value, bool valid) get_IsVisible_G(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.IsVisible ?? default(bool), __item != null);
        }

        /// <summary>
        /// Writes the bool back to the view model; skipped entirely when root is null.
        /// </summary>
        private static void set_IsVisible_H(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, bool value)
        {
            var __item = root;
            if (__item != null) __item.IsVisible = value;
        }

        private static object get_IsVisible_I(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Same null handling as get_IsVisible_G: a null root yields (false, false), not an
        /// exception.
        /// </summary>
        private static (bool value, bool valid) get_IsImpersonate_J(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.IsImpersonate ?? default(bool), __item != null);
        }

        private static void set_IsImpersonate_K(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, bool value)
        {
            var __item = root;
            if (__item != null) __item.IsImpersonate = value;
        }

        private static object get_IsImpersonate_L(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// ImpersonateUser is a string, so no default substitution is needed; a null root gives
        /// (null, false).
        /// </summary>
        private static (string value, bool valid) get_ImpersonateUser_M(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.ImpersonateUser, __item != null);
        }

        private static void set_ImpersonateUser_N(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.ImpersonateUser = value;
        }

        private static object get_ImpersonateUser_O(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// First of two accessor groups on StatusHexColor; this one and get_StatusHexColor_V read
        /// the same property in the same way, so each can serve its own binding.
        /// </summary>
        private static (string value, bool valid) get_StatusHexColor_P(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.StatusHexColor, __item != null);
        }

        /// <summary>
        /// Writes StatusHexColor; set_StatusHexColor_W writes the same property, so whichever runs
        /// last wins.
        /// </summary>
        private static void set_StatusHexColor_Q(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.StatusHexColor = value;
        }

        private static object get_StatusHexColor_R(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// StatusText follows the string pattern: a null root gives (null, false), a live root with
        /// no text gives (null, true).
        /// </summary>
        private static (string value, bool valid) get_StatusText_S(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.StatusText, __item != null);
        }

        private static void set_StatusText_T(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.StatusText = value;
        }

        private static object get_StatusText_U(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Behaves exactly like get_StatusHexColor_P; it exists as a separate group with its own
        /// setter and root accessor.
        /// </summary>
        private static (string value, bool valid) get_StatusHexColor_V(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.StatusHexColor, __item != null);
        }

        private static void set_StatusHexColor_W(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.StatusHexColor = value;
        }

        private static object get_StatusHexColor_X(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Reads the view model's OrderText property; despite the shared name, nothing in this file
        /// ties it to the orderText field.
        /// </summary>
        private static (string value, bool valid) get_OrderText_Y(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.OrderText, __item != null);
        }

        /// <summary>
        /// Assigns OrderText only when root exists; a null value is passed through unchanged.
        /// </summary>
        private static void set_OrderText_Z(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.OrderText = value;
        }

        private static object get_OrderText_AA(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Returns the selected EnumeratedItem; a live root with no selection gives (null, true),
        /// so the value must be checked as well as the flag.
        /// </summary>
        private static (GEOS.Models.EnumeratedItem value, bool valid) get_SelectedRequester_AB(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.SelectedRequester, __item != null);
        }

        /// <summary>
        /// A null value is written through to SelectedRequester whenever root exists; only a null
        /// root blocks the write.
        /// </summary>
        private static void set_SelectedRequester_AC(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, GEOS.Models.EnumeratedItem value)
        {
            var __item = root;
            if (__item != null) __item.SelectedRequester = value;
        }

        private static object get_SelectedRequester_AD(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Collection getter: a null root yields (null, false), while a live root whose
        /// RequestersList is unset yields (null, true).
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<GEOS.Models.EnumeratedItem> value, bool valid) get_RequestersList_AE(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.RequestersList, __item != null);
        }

        /// <summary>
        /// Replaces the RequestersList property as a whole rather than adding or removing items in
        /// the current collection.
        /// </summary>
        private static void set_RequestersList_AF(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, System.Collections.ObjectModel.ObservableCollection<GEOS.Models.EnumeratedItem> value)
        {
            var __item = root;
            if (__item != null) __item.RequestersList = value;
        }

        private static object get_RequestersList_AG(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// ContactsList uses the same shape as RequestersList, with an identical null rule.
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<GEOS.Models.EnumeratedItem> value, bool valid) get_ContactsList_AH(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.ContactsList, __item != null);
        }

        private static void set_ContactsList_AI(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, System.Collections.ObjectModel.ObservableCollection<GEOS.Models.EnumeratedItem> value)
        {
            var __item = root;
            if (__item != null) __item.ContactsList = value;
        }

        private static object get_ContactsList_AJ(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Selection paired with ContactsList; same (null, true) versus (null, false) distinction
        /// as SelectedRequester.
        /// </summary>
        private static (GEOS.Models.EnumeratedItem value, bool valid) get_SelectedContact_AK(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.SelectedContact, __item != null);
        }

        private static void set_SelectedContact_AL(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, GEOS.Models.EnumeratedItem value)
        {
            var __item = root;
            if (__item != null) __item.SelectedContact = value;
        }

        private static object get_SelectedContact_AM(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// For this int property a null root gives (0, false), and a live view model with zero
        /// services gives (0, true); only the flag distinguishes an absent source from a real zero.
        /// </summary>
        private static (int value, bool valid) get_ServicesCount_AN(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.ServicesCount ?? default(int), __item != null);
        }

        /// <summary>
        /// Writes the count back; an unchanged view model results when root is null.
        /// </summary>
        private static void set_ServicesCount_AO(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, int value)
        {
            var __item = root;
            if (__item != null) __item.ServicesCount = value;
        }

        private static object get_ServicesCount_AP(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// ServicesList follows the collection getter pattern of RequestersList.
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<GEOS.Models.EnumeratedItem> value, bool valid) get_ServicesList_AQ(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.ServicesList, __item != null);
        }

        private static void set_ServicesList_AR(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, System.Collections.ObjectModel.ObservableCollection<GEOS.Models.EnumeratedItem> value)
        {
            var __item = root;
            if (__item != null) __item.ServicesList = value;
        }

        private static object get_ServicesList_AS(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Same int handling as get_ServicesCount_AN: a null root reads as (0, false).
        /// </summary>
        private static (int value, bool valid) get_WorkLogsCount_AT(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.WorkLogsCount ?? default(int), __item != null);
        }

        private static void set_WorkLogsCount_AU(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, int value)
        {
            var __item = root;
            if (__item != null) __item.WorkLogsCount = value;
        }

        private static object get_WorkLogsCount_AV(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// The total time arrives already formatted as a string; these accessors neither parse nor
        /// build it.
        /// </summary>
        private static (string value, bool valid) get_WorkLogsTotalTimeString_AW(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.WorkLogsTotalTimeString, __item != null);
        }

        private static void set_WorkLogsTotalTimeString_AX(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.WorkLogsTotalTimeString = value;
        }

        private static object get_WorkLogsTotalTimeString_AY(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// The element type here is WorkLogToDisplay rather than EnumeratedItem, but the null rule
        /// is the same: (null, false) for a missing root.
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<GEOS.Models.TSM.Orders.WorkLogToDisplay> value, bool valid) get_WorkLogsList_AZ(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.WorkLogsList, __item != null);
        }

        private static void set_WorkLogsList_BA(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, System.Collections.ObjectModel.ObservableCollection<GEOS.Models.TSM.Orders.WorkLogToDisplay> value)
        {
            var __item = root;
            if (__item != null) __item.WorkLogsList = value;
        }

        private static object get_WorkLogsList_BB(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Same int handling as the other counts: a null root reads as (0, false).
        /// </summary>
        private static (int value, bool valid) get_PartsCount_BC(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.PartsCount ?? default(int), __item != null);
        }

        private static void set_PartsCount_BD(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, int value)
        {
            var __item = root;
            if (__item != null) __item.PartsCount = value;
        }

        private static object get_PartsCount_BE(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Parts collection of Parts_FindService items; same null rule as the other collection
        /// getters.
        /// </summary>
        private static (System.Collections.ObjectModel.ObservableCollection<GEOS.Models.TSM.Orders.Parts_FindService> value, bool valid) get_PartsList_BF(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.PartsList, __item != null);
        }

        private static void set_PartsList_BG(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, System.Collections.ObjectModel.ObservableCollection<GEOS.Models.TSM.Orders.Parts_FindService> value)
        {
            var __item = root;
            if (__item != null) __item.PartsList = value;
        }

        private static object get_PartsList_BH(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// RemarksText uses the string pattern; a null root gives (null, false).
        /// </summary>
        private static (string value, bool valid) get_RemarksText_BI(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.RemarksText, __item != null);
        }

        private static void set_RemarksText_BJ(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root, string value)
        {
            var __item = root;
            if (__item != null) __item.RemarksText = value;
        }

        private static object get_RemarksText_BK(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }

        /// <summary>
        /// Like BackButtonPressed, SaveButton is an ICommand with a getter but no setter.
        /// </summary>
        private static (global::System.Windows.Input.ICommand value, bool valid) get_SaveButton_BL(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root)
        {
            var __item = root;
            return (__item?.SaveButton, __item != null);
        }

        /// <summary>
        /// Last root accessor; like the others it returns the view model itself, including when it
        /// is null.
        /// </summary>
        private static object get_SaveButton_BM(GEOS.ViewModels.TSM.Reports.TSM_EditReportViewModel root) { return root; }
    }
}
