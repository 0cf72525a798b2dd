/*
 * Lists the categories a word can be placed in. Members take implicit values from zero in
 * declaration order, so reordering them changes their numbers.
 */
namespace DeID_App
{
    public enum WordRules
    {
        Whitespace,
        PatientIdentifier,
        SnomedDictionary,
        MedicalNoteCommonWOrd,
        LastNameFirstName,
        FirstNameLastName,
        StaffLastName,
        StaffFirstName,
        MedicalPhrase,
        StaffPager,
        KnownName,
        CommonWord,
        UnosCode,
        Unknown,
        ShortWord,
        StaffIdentifier,
        CommonReallyShortWord
    }
}
