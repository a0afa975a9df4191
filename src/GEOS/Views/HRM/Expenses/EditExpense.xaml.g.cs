#pragma warning disable CS1591

namespace GEOS.Views.HRM.Expenses {
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Views\\HRM\\Expenses\\EditExpense.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class EditExpense : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Switch Tips;
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Switch location;
        
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(EditExpense));
            Tips = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "Tips");
            location = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Switch>(this, "location");
        }
        static (global::System.Windows.Input.ICommand, bool) __CreateBackButtonPressedCommand(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.BackButtonPressed, true) : default);
        static object __CreateReport_Button__BackButtonPressed_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateIsImpersonate(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.IsImpersonate, true) : default);
        static void __SetIsImpersonate(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.IsImpersonate = value;
            }
        }
        static object __CreatePickerImpersonate__IsImpersonate_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateImpersonateUser(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.ImpersonateUser, true) : default);
        static void __SetImpersonateUser(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.ImpersonateUser = value;
            }
        }
        static object __CreatePickerImpersonate__ImpersonateObsColl_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateReady(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.Ready, true) : default);
        static void __SetReady(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.Ready = value;
            }
        }
        static object __CreateIconState__Ready_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateStatusColor(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.StatusColor, true) : default);
        static void __SetStatusColor(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.StatusColor = value;
            }
        }
        static object __CreateIconState__StatusColor_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateStatusName(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.StatusName, true) : default);
        static void __SetStatusName(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.StatusName = value;
            }
        }
        static object __CreateIconState__StatusName_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::System.DateTime, bool) __CreateDateSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.DateSelected, true) : default);
        static void __SetDateSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::System.DateTime value) {
            if ((bindingContext != null)) {
                bindingContext.DateSelected = value;
            }
        }
        static object __CreateDate_DatePicker__DateSelected_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateFormatDate(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.FormatDate, true) : default);
        static void __SetFormatDate(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.FormatDate = value;
            }
        }
        static object __CreateDate_DatePicker__DateFormat_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::System.DateTime, bool) __CreateHourSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.HourSelected, true) : default);
        static void __SetHourSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::System.DateTime value) {
            if ((bindingContext != null)) {
                bindingContext.HourSelected = value;
            }
        }
        static object __CreateHour_TimePicker__HourSelected_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateSummaryTXT(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.SummaryTXT, true) : default);
        static void __SetSummaryTXT(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.SummaryTXT = value;
            }
        }
        static object __CreateTxtSummary__SummaryTXT_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateError_NoSummary(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.Error_NoSummary, true) : default);
        static void __SetError_NoSummary(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.Error_NoSummary = value;
            }
        }
        static object __CreateTxtSummary__Error_NoSummary_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::System.Collections.ObjectModel.ObservableCollection<global::GEOS.Models.EnumeratedItem>, bool) __CreateExpenseTypesList(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.ExpenseTypesList, true) : default);
        static void __SetExpenseTypesList(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::System.Collections.ObjectModel.ObservableCollection<global::GEOS.Models.EnumeratedItem> value) {
            if ((bindingContext != null)) {
                bindingContext.ExpenseTypesList = value;
            }
        }
        static object __CreatePicker_Type__ExpenseTypesList_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::GEOS.Models.EnumeratedItem, bool) __CreateExpenseTypeSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.ExpenseTypeSelected, true) : default);
        static void __SetExpenseTypeSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::GEOS.Models.EnumeratedItem value) {
            if ((bindingContext != null)) {
                bindingContext.ExpenseTypeSelected = value;
            }
        }
        static object __CreatePicker_Type__ExpenseTypeSelected_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::System.Collections.ObjectModel.ObservableCollection<global::GEOS.Models.CurrencyItem>, bool) __CreateCurrencysList(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.CurrencysList, true) : default);
        static void __SetCurrencysList(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::System.Collections.ObjectModel.ObservableCollection<global::GEOS.Models.CurrencyItem> value) {
            if ((bindingContext != null)) {
                bindingContext.CurrencysList = value;
            }
        }
        static object __CreatePicker_Currency__CurrencysList_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::GEOS.Models.CurrencyItem, bool) __CreateCurrSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.CurrSelected, true) : default);
        static void __SetCurrSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::GEOS.Models.CurrencyItem value) {
            if ((bindingContext != null)) {
                bindingContext.CurrSelected = value;
            }
        }
        static object __CreatePicker_Currency__CurrSelected_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateError_NoAmmount(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.Error_NoAmmount, true) : default);
        static void __SetError_NoAmmount(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.Error_NoAmmount = value;
            }
        }
        static object __CreateEntry_Currency__Error_NoAmmount_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateSelectedCurrencySymbol(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => (((bindingContext != null) ? bindingContext.CurrSelected : null) != null) ? (((bindingContext != null) ? bindingContext.CurrSelected : null).Symbol, true) : default;
        static void __SetSelectedCurrencySymbol(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((((bindingContext != null) ? bindingContext.CurrSelected : null) != null)) {
                ((bindingContext != null) ? bindingContext.CurrSelected : null).Symbol = value;
            }
        }
        static object __CreateLabel__SelectedCurrencySymbol_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static object __CreateLabel__CurrSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult.CurrSelected;
        static (double, bool) __CreateAmount(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.Amount, true) : default);
        static void __SetAmount(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, double value) {
            if ((bindingContext != null)) {
                bindingContext.Amount = value;
            }
        }
        static object __CreateEntry_Currency__Amount_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateAmountConverted(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.AmountConverted, true) : default);
        static void __SetAmountConverted(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.AmountConverted = value;
            }
        }
        static object __CreateEntry_Currency__AmountConverted_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateConversionIsVisible(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.ConversionIsVisible, true) : default);
        static void __SetConversionIsVisible(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.ConversionIsVisible = value;
            }
        }
        static object __CreateEntry_Currency__ConversionIsVisible_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateSwitchTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.SwitchTip, true) : default);
        static void __SetSwitchTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.SwitchTip = value;
            }
        }
        static object __CreateTips_Switch__SwitchTip_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateLabelTipYesNo(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.LabelTipYesNo, true) : default);
        static void __SetLabelTipYesNo(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((bindingContext != null)) {
                bindingContext.LabelTipYesNo = value;
            }
        }
        static object __CreateLabel__LabelTipYesNo_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateTipCurrSymbol(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => (((bindingContext != null) ? bindingContext.CurrSelected : null) != null) ? (((bindingContext != null) ? bindingContext.CurrSelected : null).Symbol, true) : default;
        static void __SetTipCurrSymbol(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((((bindingContext != null) ? bindingContext.CurrSelected : null) != null)) {
                ((bindingContext != null) ? bindingContext.CurrSelected : null).Symbol = value;
            }
        }
        static object __CreateAmountTipLabel__TipCurrSymbol_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static object __CreateAmountTipLabel__CurrSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult.CurrSelected;
        static (double, bool) __CreateTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.Tip, true) : default);
        static void __SetTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, double value) {
            if ((bindingContext != null)) {
                bindingContext.Tip = value;
            }
        }
        static object __CreateEntry_Currency_2__Tip_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (string, bool) __CreateTipSelectedDisplay(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => (((bindingContext != null) ? bindingContext.TipSelected : null) != null) ? (((bindingContext != null) ? bindingContext.TipSelected : null).Display, true) : default;
        static void __SetTipSelectedDisplay(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, string value) {
            if ((((bindingContext != null) ? bindingContext.TipSelected : null) != null)) {
                ((bindingContext != null) ? bindingContext.TipSelected : null).Display = value;
            }
        }
        static object __CreateTipTypeDisplayLabel__TipSelectedDisplay_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static object __CreateTipTypeDisplayLabel__TipSelected(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult.TipSelected;
        static (bool, bool) __CreateTipEnable(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.TipEnable, true) : default);
        static void __SetTipEnable(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.TipEnable = value;
            }
        }
        static object __CreatePicker_Currency_Copy__TipEnable_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreateTipIsVisible(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.TipIsVisible, true) : default);
        static void __SetTipIsVisible(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.TipIsVisible = value;
            }
        }
        static object __CreateEntry_PopTip_2__TipIsVisible_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (bool, bool) __CreatePopTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.PopTip, true) : default);
        static void __SetPopTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, bool value) {
            if ((bindingContext != null)) {
                bindingContext.PopTip = value;
            }
        }
        static object __CreateEntry_PopTip_2__PopTip_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::System.Windows.Input.ICommand, bool) __CreateClosePopTip(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.ClosePopTip, true) : default);
        static object __CreateEntry_PopTip_2__ClosePopTip_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
        static (global::System.Collections.Generic.List<global::GEOS.Models.TipModel>, bool) __CreateTipValues(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext) => ((bindingContext != null) ? (bindingContext.TipValues, true) : default);
        static void __SetTipValues(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindingContext, global::System.Collections.Generic.List<global::GEOS.Models.TipModel> value) {
            if ((bindingContext != null)) {
                bindingContext.TipValues = value;
            }
        }
        static object __CreatePicker_Currency_Copy_1__TipValues_1(global::GEOS.ViewModels.HRM.Expenses.EditExpenseViewModel bindableObjectOfResult) => bindableObjectOfResult;
    }
}

#pragma warning restore CS1591
