/*
 * Groups a list of boxes under a key for display, together with a selection flag and a count
 * label. The constructor turns a null or empty key into an empty string. Given a list, it wraps
 * its items in an observable collection and formats the count. Given null, it only marks that
 * there are no boxes, and the two flags are kept opposite by HaveBoxesToDisplay's setter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GEOS.Models.WMS.Packing;
using GEOS.ViewModels.Common;

namespace GEOS.ViewModels.WMS.Packing
{
    public class GroupedBoxesStates : BaseViewModel
    {
        public GroupedBoxesStates(string groupKey, List<WMS_BoxToDisplay> boxes)
        {
            if (String.IsNullOrEmpty(groupKey))
            {
                GroupKey = string.Empty;
            }
            else
            {
                GroupKey = groupKey;
            }
            // With null boxes, Boxes, BoxesToDisplay and BoxesCount all stay null.
            // HaveBoxesToDisplay set to false still sets NoBoxesToDisplay to true.
            if (boxes == null)
            {
                HaveBoxesToDisplay = false;
            }
            else
            {
                Boxes = boxes;
                // The collection is built from the list's items at this moment, so later changes
                // to Boxes do not reach BoxesToDisplay. For three boxes the label is the Count
                // resource text followed by ": 3".
                BoxesToDisplay = new ObservableCollection<WMS_BoxToDisplay>(Boxes);
                BoxesCount = string.Format("{0}: {1}", Resources.AppResources.Count, BoxesToDisplay.Count);
                HaveBoxesToDisplay = true;
            }
        }

        public string GroupKey { get; }
        private bool isSelected;
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (value == isSelected)
                    return;

                SetProperty(ref isSelected, value);
            }
        }

        string _boxesCount;
        public string BoxesCount
        {
            set
            {
                SetProperty(ref _boxesCount, value);
            }
            get
            {
                return _boxesCount;
            }
        }


        public List<WMS_BoxToDisplay> Boxes;

        ObservableCollection<WMS_BoxToDisplay> _boxesToDisplay;
        public ObservableCollection<WMS_BoxToDisplay> BoxesToDisplay
        {
            set
            {
                SetProperty(ref _boxesToDisplay, value);
            }
            get
            {
                return _boxesToDisplay;
            }
        }

        bool _haveBoxesToDisplay;
        public bool HaveBoxesToDisplay
        {
            set
            {
                SetProperty(ref _haveBoxesToDisplay, value);
                // NoBoxesToDisplay is recomputed on every assignment here, so it stays the inverse
                // of HaveBoxesToDisplay.
                NoBoxesToDisplay = !value;
            }
            get
            {
                return _haveBoxesToDisplay;
            }
        }

        bool _noBoxesToDisplay;
        public bool NoBoxesToDisplay
        {
            set
            {
                SetProperty(ref _noBoxesToDisplay, value);
            }
            get
            {
                return _noBoxesToDisplay;
            }
        }
    }
}
