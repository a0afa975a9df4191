/*
 * Groups a set of modules under one key for display, holding both the full list and an observable
 * copy that the view binds to. The constructor turns a null or empty key into an empty string and
 * a null module sequence into an empty list. It then sorts the modules by translated name and
 * copies them into ModulesToDisplay. CountModules is built only in the constructor, as the
 * localized "Count" label and the number of modules at that moment.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GEOS.Models;
using GEOS.Models.PCM;
using GEOS.Resources;
using GEOS.Services;
using GEOS.ViewModels.Common;
using GEOS.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace GEOS.ViewModels.PCM.Modules
{
    public class GroupedModulesClass : BaseViewModel
    {
        public GroupedModulesClass(string groupKey, IEnumerable<ModuleClass> modules)
        {
            if(string.IsNullOrEmpty(groupKey))
            {
                GroupKey = string.Empty;
            }
            else
            {
                this.GroupKey = groupKey;
            }

            if (modules == null)
            {
                this.AllModules = new List<ModuleClass>();
            }
            else
            {
                // OrderBy is a stable sort, so modules with equal translated names keep their
                // input order; with the default string comparer a null name sorts before any text.
                this.AllModules = modules.OrderBy(m => m.NameTranslated).ToList();
            }
               
            ModulesToDisplay = new ObservableCollection<ModuleClass>(AllModules);
            CountModules = string.Format("{0}: {1}", AppResources.Count,ModulesToDisplay.Count);
        }

        /// <summary>
        /// Fixed at construction and read-only, so it can serve as the unfiltered source when
        /// ModulesToDisplay is narrowed.
        /// </summary>
        public IReadOnlyList<ModuleClass> AllModules { get; }
        #region list of modules by sector
        ObservableCollection<ModuleClass> _modulesToDisplay;
        public ObservableCollection<ModuleClass> ModulesToDisplay
        {
            get { return _modulesToDisplay; }
            set { SetProperty(ref _modulesToDisplay, value); }
        }
        #endregion

        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Returning early on an unchanged value means no change notification is raised
                // when a binding writes back the same value.
                if (value == isSelected)
                    return;

                SetProperty(ref isSelected, value);
            }
        }

        public string GroupKey { get; }

        #region counts
        private string _countModules;

        public string CountModules
        {
            get { return _countModules; }
            set { SetProperty(ref _countModules, value); }
        }
        #endregion
    }
}
