/*
 * Leave data for the HR screens. LeavesResponse wraps the list of Leave records with a success
 * flag, company, terms and error. LeaveToDisplay is the row a list binds to, with dates, times,
 * names and HTML colours as ready-made text. Only its IsSelected property raises PropertyChanged;
 * CreatorInfo pairs an id with a full name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GEOS.Models.HRM.Leaves
{
    /// <summary>
    /// Leaves is meaningful alongside success and error, so callers check those first.
    /// </summary>
    public class LeavesResponse
    {
        public bool success { get; set; }
        public string company { get; set; }
        public string terms { get; set; }
        public Error error { get; set; }
        public List<Leave> Leaves { get; set; }
    }

    /// <summary>
    /// OriginalDate and DateToDisplay are both strings, so any comparison of dates works on the
    /// text unless it is parsed first.
    /// </summary>
    public class LeaveToDisplay : INotifyPropertyChanged
    {
        #region Properties
        public int Id { get; set; }
        public String OriginalDate { get; set; }
        public String DateToDisplay { get; set; }
        public String TimeRange { get; set; }
        public String TotalTime { get; set; }
        public int TypeId { get; set; }
        public String TypeName { get; set; }
        public String TypeColorHTML { get; set; }
        public int StatusID { get; set; }
        public String StatusName { get; set; }
        public String StatusColorHTML { get; set; }
        public bool HaveAttachment { get; set; }
		/// <summary>
		/// AllDayEvent is a plain flag set next to TimeRange and TotalTime; nothing here ties them
		/// together.
		/// </summary>
		public bool AllDayEvent { get; set; }
		#endregion

		#region Binding Properties
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// The explicit argument passed from IsSelected overrides the CallerMemberName default, so
		/// the event always names "IsSelected".
		/// </summary>
		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private bool isSelected;
		/// <summary>
		/// IsSelected is the one notifying property, so selection state is the only change a bound
		/// view picks up after binding.
		/// </summary>
		public bool IsSelected
		{
			get { return isSelected; }
			set
			{
				isSelected = value;
				NotifyPropertyChanged("IsSelected");
			}
		}

		/// <summary>
		/// IsRegisteredManually sits in the binding region but is a plain auto-property and raises
		/// no PropertyChanged.
		/// </summary>
		public bool IsRegisteredManually { get; set; }
        #endregion

        /// <summary>
        /// One line for the day popup: type, time range and duration.
        /// </summary>
        public String LeaveString => $"{TypeName}: {TimeRange} ({TotalTime})";
    }
    
    public class CreatorInfo
    {
        public int Id { get; set; }
        public string FullName { get; set; }
    }
}
