/*
 * Holds an institution's integer Id and Name, and each setter raises a change notification named
 * after its property. DBAccessor.GetInstitutions fills both values from the database.
 */
using BrideBex.Helpers;
using System;

namespace BrideBex.LocationMapping
{
    public class Institution : NotificationObject
    {
        private Int32 _institutionId;
        private String _name;

        public Int32 Id
        {
            get
            {
                return _institutionId;
            }
            set
            {
                _institutionId = value;
                RaisePropertyChanged("Id");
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

        public Institution()
        {
        }
    }
}
