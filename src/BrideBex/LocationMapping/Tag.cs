/*
 * Holds one location tag as a bindable object whose four setters each store the value and raise
 * PropertyChanged with the property's name, even when the value is unchanged.
 */
using BrideBex.Helpers;
using System;

namespace BrideBex.LocationMapping
{
    /// <summary>
    /// Location tag row. IsChecked shows whether every selected location is a member.
    /// </summary>
    public class Tag : NotificationObject
    {
        /// <summary>
        /// Tag does not override Equals or GetHashCode, so the view model's tagMembers dictionary
        /// matches a tag only by instance; lookups work for the Tag objects listed in Tags, which
        /// are that dictionary's keys.
        /// </summary>
        private Decimal _cyvavikLocationTagId;
        private String _name;
        private String _description;
        private bool _isChecked;

        public Decimal CyvavikLocationTagID
        {
            get
            {
                return _cyvavikLocationTagId;
            }
            set
            {
                _cyvavikLocationTagId = value;
                RaisePropertyChanged("CyvavikLocationTagID");
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                RaisePropertyChanged("Name");
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                RaisePropertyChanged("Description");
            }
        }

        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                _isChecked = value;
                RaisePropertyChanged("IsChecked");
            }
        }

        /// <summary>
        /// Assigns through the setters, so each raises PropertyChanged, with no handler attached
        /// yet.
        /// </summary>
        public Tag(decimal cyvavikLocationTagID, string name, string description)
        {
            CyvavikLocationTagID = cyvavikLocationTagID;
            Name = name;
            Description = description;
        }
    }
}
