#pragma warning disable 1591

#pragma warning restore 1591

namespace GEOS.Views.APM.ActionPlans {
    
    
    /// <summary>
    /// APListManager
    /// </summary>
    public partial class APListManager : global::Xamarin.Forms.ContentPage {
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(APListManager));
            drawer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::DevExpress.XamarinForms.Navigation.DrawerView>(this, "drawer");
        }
        static (string, bool) __XamlBindingStatic_0_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((string formatdate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).FormatDate, true);
        }
        static void __XamlBindingStatic_0_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, string value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.FormatDate = (string)value;
        }
        static object __XamlBindingStatic_1_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.DateTime, bool) __XamlBindingStatic_2_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.DateTime startdate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).StartDate, true);
        }
        static void __XamlBindingStatic_2_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, global::System.DateTime value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.StartDate = (global::System.DateTime)value;
        }
        static object __XamlBindingStatic_3_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (bool, bool) __XamlBindingStatic_4_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((bool isimpersonate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).IsImpersonate, true);
        }
        static void __XamlBindingStatic_4_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, bool value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.IsImpersonate = (bool)value;
        }
        static object __XamlBindingStatic_5_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (string, bool) __XamlBindingStatic_6_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((string impersonateUser, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).ImpersonateUser, true);
        }
        static void __XamlBindingStatic_6_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, string value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.ImpersonateUser = (string)value;
        }
        static object __XamlBindingStatic_7_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (string, bool) __XamlBindingStatic_8_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((string formatdate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).FormatDate, true);
        }
        static void __XamlBindingStatic_8_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, string value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.FormatDate = (string)value;
        }
        static object __XamlBindingStatic_9_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.DateTime, bool) __XamlBindingStatic_10_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.DateTime startdate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).StartDate, true);
        }
        static void __XamlBindingStatic_10_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, global::System.DateTime value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.StartDate = (global::System.DateTime)value;
        }
        static object __XamlBindingStatic_11_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (string, bool) __XamlBindingStatic_12_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((string formatdate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).FormatDate, true);
        }
        static void __XamlBindingStatic_12_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, string value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.FormatDate = (string)value;
        }
        static object __XamlBindingStatic_13_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.DateTime, bool) __XamlBindingStatic_14_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.DateTime enddate, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).EndDate, true);
        }
        static void __XamlBindingStatic_14_SetProperty(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __target, global::System.DateTime value) {
            if (__target == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return ;
            }
            __target.EndDate = (global::System.DateTime)value;
        }
        static object __XamlBindingStatic_15_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.Windows.Input.ICommand, bool) __XamlBindingStatic_16_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.Windows.Input.ICommand optionsClicked, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).OptionsClicked, true);
        }
        static object __XamlBindingStatic_17_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.Windows.Input.ICommand, bool) __XamlBindingStatic_18_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.Windows.Input.ICommand taskClicked, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).TaskClicked, true);
        }
        static object __XamlBindingStatic_19_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.Windows.Input.ICommand, bool) __XamlBindingStatic_20_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.Windows.Input.ICommand taskClicked, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).TaskClicked, true);
        }
        static object __XamlBindingStatic_21_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
        static (global::System.Windows.Input.ICommand, bool) __XamlBindingStatic_22_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            object __value = (object)(__targetObject);
            if (__value == default(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)) {
                return default((global::System.Windows.Input.ICommand taskClicked, bool __hasValue));
            }
            return (((global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel)__value).TaskClicked, true);
        }
        static object __XamlBindingStatic_23_SetTargetObject(global::GEOS.ViewModels.APM.ActionPlans.APListManagerViewModel __targetObject) {
            return (__targetObject);
        }
    }
}
