using BrideBex.Helpers;
using System.Collections.Generic;

namespace BrideBex.CaseViewerV2.View.ContentAreas
{
    /// <summary>
    /// Group of charts which are displayed together
    /// </summary>
    public class ChartGroup : NotificationObject
    {
        private string _groupName;
        /// <summary>
        /// List of charts contained in this group (need not be contiguous)
        /// </summary>
        private List<ChartItem> _charts;
        private bool _groupSelectEnabled;
        private bool _isVisible;
        private bool _isOpen;

        /// <summary>
        /// Name / header of this group of charts
        /// </summary>
        public string GroupName
        {
            get { return _groupName; }
            set
            {
                _groupName = value;
                RaisePropertyChanged("GroupName");
            }
        }

        /// <summary>
        /// List of charts contained in this group (need not be contiguous)
        /// </summary>
        public List<ChartItem> Charts
        {
            get { return _charts; }
            set
            {
                _charts = value;
                RaisePropertyChanged("Charts");
            }
        }

        /// <summary>
        /// Enables and disables whether a whole group can be
        /// selected to filter the display.
        /// </summary>
        public bool GroupSelectEnabled
        {
            get { return _groupSelectEnabled; }
            set
            {
                _groupSelectEnabled = value;
                RaisePropertyChanged("GroupSelectEnabled");
            }
        }

        /// <summary>
        /// Whether the whole group is displayed or hidden (only update via the ChartItems)
        /// </summary>
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // Acts only on a real change. Setting the current value raises nothing and never
                // reopens a group the user has closed.
                if(_isVisible != value)
                {
                    _isVisible = value;
                    RaisePropertyChanged("IsVisible");
                    // if a user sets the _displaySeries by applying a filter
                    // they are now unaware that there are other available series
                    // to display. Expanding the group is a clue that other series
                    // are available to display
                    if(value && !IsOpen)
                    {
                        IsOpen = true;
                        RaisePropertyChanged("IsOpen");
                    }
                }
            }
        }

        /// <summary>
        /// Whether to display the charts within the group
        /// </summary>
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                _isOpen = value;
                RaisePropertyChanged("IsOpen");
            }
        }

        /// <summary>
        /// Creates a Chart Group
        /// </summary>
        /// <param name="name">Header for the group</param>
        /// <param name="groupSelect">Whether to enable group selection (user can use
        /// the group label to select all of the charts within the group for display)</param>
        public ChartGroup(string name, bool groupSelect=true)
        {
            GroupName = name;
            Charts = new List<ChartItem>();
            GroupSelectEnabled = groupSelect;
            // Fields are set directly so construction raises no IsVisible change and does not run
            // the auto-open rule. A new group starts visible and open.
            _isVisible = true;
            _isOpen = true;
        }


    }
}
