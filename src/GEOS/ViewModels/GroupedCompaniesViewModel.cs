/*
 * Bundles the CompaniesItem entries that share one GroupKey, together with an IsSelected flag, for
 * grouped display. The constructor normalizes its inputs: a null or empty key becomes
 * string.Empty, a null sequence becomes an empty list, and any other sequence is copied with
 * ToList, so later changes to the source do not reach Companies.
 */
using GEOS.Models;
using GEOS.ViewModels.Common;
using System.Collections.Generic;
using System.Linq;

namespace GEOS.ViewModels
{
    public class GroupedCompaniesViewModel : BaseViewModel
    {
        #region Attributes
        bool isSelected = false;
        #endregion

        #region Properties
        public IReadOnlyList<CompaniesItem> Companies { get; }
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                // Returns early when the value is unchanged, so SetProperty runs only on an actual
                // change.
                if (value == isSelected)
                    return;
                SetProperty(ref isSelected, value);
            }
        }
        public string GroupKey { get; }
        #endregion

        #region Constructor
        public GroupedCompaniesViewModel(string groupKey, IEnumerable<CompaniesItem> companys)
        {
            if(string.IsNullOrEmpty(groupKey))
                GroupKey = string.Empty;
            else
                GroupKey = groupKey;

            if(companys == null)
                Companies = new List<CompaniesItem>();
            else
                Companies = companys.ToList();
        }
        #endregion
    }
}
