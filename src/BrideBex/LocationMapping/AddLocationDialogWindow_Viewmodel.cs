/*
 * Holds the state behind the add-location dialog: the typed name, the chosen type and the list of
 * types offered. The setters raise change notifications by property name, so the bound dialog sees
 * values set from code.
 */
using System.Collections.Generic;
using BrideBex.Helpers;

namespace BrideBex.LocationMapping
{
  public class AddLocationDialogWindow_Viewmodel:NotificationObject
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

    public AddLocationDialogWindow_Viewmodel(List<string> allowedTypes)
    {
      // The caller's list object is kept as is, not copied, and no notification is raised for it
      // here.
      this._availableTypes = allowedTypes;
      // One allowed type is preselected; for example, a list holding only "Room" sets
      // SelectedLocationType to "Room", so OK passes without a choice. An empty or longer list
      // leaves the type null.
      if (allowedTypes.Count == 1)
        this.SelectedLocationType = this._availableTypes[0];
    }
  }
}
