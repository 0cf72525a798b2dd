/*
 * Defines column visibility levels, the grouping kinds used to organise configuration data, and a
 * vendor list. The CompletionHandler delegate has the same signature as a BackgroundWorker
 * RunWorkerCompleted handler.
 */
namespace Configurator {
    public enum ColumnVisibility {
        Hidden,
        Normal,
        Editable
    }

    public delegate void CompletionHandler(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e);

    public enum GroupType {
        IntraopNotes,
        IntraopNoteDetails,
        LabVariables,
        LabFlags,
        MedicationUnits,
        MedicationsFluids,
        Outcomes,
        Physiologic,
        Preop,
        ProcedureNotes,
        ProcedureServices,
        Races,
        RoomTypes,
        Routes,
        Staff,
        SitesSide,
        SitesType,
        SitesLocation,
        SitesSize
    }

    /// <summary>
    /// Numbering starts at 1, so the default value of zero matches no named vendor.
    /// </summary>
    enum VendorType {
        Centricity = 1,
        CompuRecord = 2,
        MetaVision = 3,
        Picis = 4
    }
}
