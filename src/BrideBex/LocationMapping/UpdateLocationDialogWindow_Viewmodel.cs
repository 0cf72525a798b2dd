/*
 * Holds the state behind the update-location dialog, starting from a location's current name and
 * type. A current type of "Unspecified" is added to the offered types, so it stays shown. A single
 * allowed type then overrides the current selection.
 */
using System.Collections.Generic;
using BrideBex.Helpers;

namespace BrideBex.LocationMapping
{
  public class UpdateLocationDialogWindow_Viewmodel:NotificationObject
  {
    string _name;
    public string Name
    {
      get
      {
        return this._name;
      }
      set
      {
        this._name = value;
        RaisePropertyChanged("Name");
      }
    }
    string _selectedLocationType;
    public string SelectedLocationType
    {
      get
      {
        return this._selectedLocationType;
      }
      set
      {
        this._selectedLocationType = value;
        RaisePropertyChanged("SelectedLocationType");
      }
    }
    List<string> _availableTypes;
    public List<string> AvailableTypes
    {
      get
      {
        return this._availableTypes;
      }
      set
      {
        this._availableTypes = value;
        RaisePropertyChanged("AvailableTypes");
      }
    }

    public UpdateLocationDialogWindow_Viewmodel(List<string> allowedTypes, string name, string currentType)
    {
      // The list is copied, so adding "Unspecified" below does not change the caller's list.
      _availableTypes = new List<string>(allowedTypes);
      Name = name;
      SelectedLocationType = currentType;
      if(currentType == "Unspecified")
      {        
        string unspecifiedText = "Unspecified";
        _availableTypes.Add(unspecifiedText); //Keeps the current Unspecified type selectable even though it is not among the allowed types.
        SelectedLocationType = unspecifiedText; 
      }
      // The count is taken from allowedTypes, not the copy. For example, allowed ["A"] with
      // current "Unspecified" gives ["A","Unspecified"], and then "A" is selected.
      if (allowedTypes.Count == 1)
        this.SelectedLocationType = this._availableTypes[0];
    }
  }
}
