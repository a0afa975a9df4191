/*
 * Builds one region's display group. The constructor turns a null or empty key into an empty
 * string, groups the given customer sites by their group name into collapsed SitesOfCustomer
 * entries, and publishes them both as a plain list and as an observable collection, together with
 * a localized count text. When customers is null, only an empty list is made, and SitesToDisplay
 * and SitesCount stay null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GEOS.Models.CRM;
using GEOS.Resources;

namespace GEOS.ViewModels.CRM.Sites
{
    /// <summary>
    /// Class to GroupedSitesByRegion
    /// </summary>
    public class GroupedSitesByRegion : Common.BaseViewModel
    {
        bool isSelected;
        public List<SitesOfCustomer> SitesByCustomer;

        /// <summary>
        /// Method to GroupedSitesByRegion
        /// </summary>
        public GroupedSitesByRegion(string groupKey, IEnumerable<CustomerClass> customers)
        {
            if (string.IsNullOrEmpty(groupKey))
            {
                this.GroupKey = string.Empty;
            }
            else
            {
                this.GroupKey = groupKey;
            }

            if (customers == null)
            {
                this.SitesByCustomer = new List<SitesOfCustomer>();
            }
            else
            {                
                this.SitesByCustomer = new List<SitesOfCustomer>();
                // GroupBy keeps the order in which each key first appears: sites from groups A, B,
                // A give A with 2 sites, then B with 1. Every customer needs a non-null Group
                // here.
                foreach (var sitesOfCustomer in customers.GroupBy(c => c.Group.Name))
                {
                    SitesByCustomer.Add(new SitesOfCustomer
                    {
                        CustomerName = sitesOfCustomer.Key,
                        Sites = sitesOfCustomer.ToList(),
                        SitesCount = sitesOfCustomer.Count(),
                        IsExpanded = false,
                        ArrowImage = "ic_notExpand_blue.png"
                    });
                }

                SitesToDisplay = new ObservableCollection<SitesOfCustomer>(SitesByCustomer);
                // The count is the number of customer groups, not of sites: the example above
                // gives the Count label followed by ": 2".
                SitesCount = $"{AppResources.Count}: {SitesToDisplay.Count()}";
            }
        }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                // An unchanged value returns before SetProperty is called.
                if (value == isSelected)
                    return;

                SetProperty(ref isSelected, value);
            }
        }

        public string GroupKey { get; }

        string _sitesCount;
        public string SitesCount
        {
            get { return _sitesCount; }
            set { SetProperty(ref _sitesCount, value); }
        }

        ObservableCollection<SitesOfCustomer> _sitesToDisplay;
        public ObservableCollection<SitesOfCustomer> SitesToDisplay
        {
            get { return _sitesToDisplay; }
            set { SetProperty(ref _sitesToDisplay, value); }
        }
    }
}
