/*
 * Tests record blinding, upload date-range checks and the AQI local extract. The blinding test
 * builds records from Field arrays through a small helper. It checks which identifiers survive and
 * in what order, that hashes follow the key, and that a record survives a BinaryFormatter round
 * trip. The AQI test finds a non-public view model by name through reflection and fills its
 * properties on an instance made without running a constructor. It then invokes the file-writing
 * methods in order and parses the XML they write.
 */
using BrideBex.TransferApp;
using SharedTransferObjects;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using Xunit;
using Field = Spicy.Primitives.Field;

namespace BrideBex.Tests
{
    public class TransferTests
    {
        /// <summary>
        /// Wraps a name and a boxed value in a Field, so the test arrays below read as name/value
        /// pairs.
        /// </summary>
        private static Field F(string name, object value)
        {
            return new Field { Name = name, Value = value };
        }

        [Fact]
        public void BlindedRecordKeepsCleanFieldsInOrder_AndDropsGarbage()
        {
            Field[] patient =
            {
                F("FirstName", "Baby Boy"),
                F("LastName", " Smith "),
                F("DOB", new DateTime(1900, 1, 1)),
                F("SSN", "123-45-0000"),
                F("PhoneNumber", "555-555-5555"),
                F("Street", "Homeless"),
                F("City", "Springfield"),
                F("SSN", "12345678"),
            };
            // The builder is expected to drop every field here except LastName and City, including
            // both SSN entries. The kept identifiers must also appear in input order.
            CyvavikBlindedRecord garbage = new CyvavikBlindedRecordBuilder("key-1").Build(patient);
            Assert.Equal(new[] { "LastName", "City" }, garbage.Identifiers.Select(i => i.Type));

            Field[] clean =
            {
                F("FirstName", "John"),
                F("DOB", new DateTime(1980, 5, 2)),
                F("SSN", "123-45-6789"),
                F("PhoneNumber", "(555) 123-4567"),
            };
            CyvavikBlindedRecord record = new CyvavikBlindedRecordBuilder("key-1").Build(clean);
            Assert.Equal(new[] { "FirstName", "DOB", "SSN", "PhoneNumber" }, record.Identifiers.Select(i => i.Type));
            // Each kept identifier must carry a non-empty hash and a non-null Permutations value.
            Assert.All(record.Identifiers, i => Assert.False(string.IsNullOrEmpty(i.Hash)));
            Assert.All(record.Identifiers, i => Assert.NotNull(i.Permutations));

            // The key the service hands out decides the hashes.
            CyvavikBlindedRecord sameKey = new CyvavikBlindedRecordBuilder("key-1").Build(clean);
            CyvavikBlindedRecord otherKey = new CyvavikBlindedRecordBuilder("key-2").Build(clean);
            // Building twice with the same key must give equal hashes, so the hashing is
            // deterministic for a key; a different key must change it.
            Assert.Equal(record.Identifiers[0].Hash, sameKey.Identifiers[0].Hash);
            Assert.NotEqual(record.Identifiers[0].Hash, otherKey.Identifiers[0].Hash);

            // The upload serialises the record with BinaryFormatter before zipping it.
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, record);
            // Rewinds the stream so Deserialize reads from the first byte rather than from the end
            // left by Serialize.
            stream.Position = 0;
            CyvavikBlindedRecord copy = (CyvavikBlindedRecord)new BinaryFormatter().Deserialize(stream);
            Assert.Equal(record.Identifiers.Select(i => i.Hash), copy.Identifiers.Select(i => i.Hash));
        }

        [Fact]
        public void UploadDateRangeNeedsBothEndsInOrder()
        {
            DateTime day = new DateTime(2024, 3, 1);
            // A range is valid only when both ends are set and start is not after end. Equal ends
            // pass, and a start one day past the end fails.
            Assert.False(new UploadOptions { startDate = null, endDate = day }.IsValidDateRange());
            Assert.False(new UploadOptions { startDate = day, endDate = null }.IsValidDateRange());
            Assert.False(new UploadOptions { startDate = day.AddDays(1), endDate = day }.IsValidDateRange());
            Assert.True(new UploadOptions { startDate = day, endDate = day }.IsValidDateRange());
            Assert.True(new UploadOptions { startDate = day, endDate = day.AddMonths(1) }.IsValidDateRange());
        }

        // AqiProgressViewModel starts its database worker in the constructor, so the extract's
        // file steps are reached on an uninitialised instance.
        private static readonly Type AqiViewModel = typeof(UploadOptions).Assembly.GetType("BrideBex.AqiTransfer.AqiProgressViewModel");

        /// <summary>
        /// GetUninitializedObject leaves every field at its default (null, zero, false), so only
        /// the properties set below hold values. Each flag pair is set as complements, so exactly
        /// one of each pair is true.
        /// </summary>
        private static object NewAqi(string folder, bool generateFileOnly, bool submitToTest, bool resubmission)
        {
            object vm = FormatterServices.GetUninitializedObject(AqiViewModel);
            Set(vm, "PracticeName", "Clinic");
            Set(vm, "PracticeID", 42);
            Set(vm, "StartDate", new DateTime(2024, 1, 1));
            Set(vm, "EndDate", new DateTime(2024, 1, 31));
            Set(vm, "FolderPath", folder);
            Set(vm, "GenerateFileOnly", generateFileOnly);
            Set(vm, "SubmitToAqi", !generateFileOnly);
            Set(vm, "SubmitToTest", submitToTest);
            Set(vm, "SubmitToProduction", !submitToTest);
            Set(vm, "Resubmission", resubmission);
            Set(vm, "NotifyFirstName", "Ann");
            Set(vm, "NotifyLastName", "Lee");
            Set(vm, "NotifyEmail", "ann@example.org");
            return vm;
        }

        private static void Set(object target, string property, object value)
        {
            // Looks the property up as public or non-public; a misspelled name makes GetProperty
            // return null, and SetValue then throws.
            AqiViewModel.GetProperty(property, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static object Call(object target, string method)
        {
            // Only non-public instance methods are found; a public or missing name yields null and
            // Invoke throws NullReferenceException.
            return AqiViewModel.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, null);
        }

        private static string FilePath(object vm)
        {
            return (string)AqiViewModel.GetProperty("FilePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);
        }

        [Fact]
        public void AqiLocalExtractIsNamedForPracticeAndDates_WithHeaderAndFooter()
        {
            string folder = Path.Combine(Path.GetTempPath(), "aqi-" + Guid.NewGuid().ToString("N"));
            // Arguments mean local file only, production rather than test, and a resubmission.
            object vm = NewAqi(folder, true, false, true);
            Call(vm, "SetupNewFile");
            Call(vm, "WriteHeader");
            Call(vm, "WriteFooter");

            string path = FilePath(vm);
            // Takes the text after the last backslash; if there is none, LastIndexOf gives -1,
            // plus one is 0, and the whole path is compared.
            Assert.Equal("Clinic_PID(42)_DOSSTART(20240101)_DOSEND(20240131).xml", path.Substring(path.LastIndexOf('\\') + 1));
            // The default GetProperty flags find only a public instance property, unlike the
            // helpers above.
            Assert.Equal("Generate local file", AqiViewModel.GetProperty("SubmissionMethod").GetValue(vm));

            XDocument doc = XDocument.Parse(File.ReadAllText(path));
            XNamespace ns = "https://www.aqihq.org/AQIXMLResources/AQISchema.xsd";
            Assert.Equal(ns + "AnesthesiaRecords", doc.Root.Name);
            XElement header = doc.Root.Element(ns + "RecordHeader");
            // Every lookup is qualified with the schema namespace. A missing element casts to a
            // null string, so the assertion fails instead of throwing.
            Assert.Equal("42", (string)header.Element(ns + "PracticeID"));
            Assert.Equal("CYVAVIK", (string)header.Element(ns + "CreatedBy"));
            // The address sits below the header's direct children, and Single demands exactly one
            // match.
            Assert.Equal("ann@example.org", (string)header.Descendants(ns + "EmailNotificationAddress").Single());
            Assert.Equal("2017V1.0R", (string)header.Element(ns + "AQIXMLVersion"));
            Directory.Delete(folder, true);
        }
    }
}
