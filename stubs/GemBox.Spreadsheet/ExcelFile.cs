// Replacement for GemBox.Spreadsheet's ExcelFile and save options (not the original library).
// A workbook is an EPPlus 4.5.3.3 ExcelPackage; only .xlsx is read and written.
using System.IO;
using OfficeOpenXml;

namespace GemBox.Spreadsheet
{
    public sealed class ExcelFile
    {
        private readonly ExcelPackage package;

        public ExcelFile()
            : this(new ExcelPackage())
        {
        }

        private ExcelFile(ExcelPackage package)
        {
            this.package = package;
            Worksheets = new ExcelWorksheetCollection(package.Workbook.Worksheets);
        }

        public ExcelWorksheetCollection Worksheets { get; }

        /// <summary>
        /// Reads an .xlsx file. A missing file throws, and so does a password-encrypted one,
        /// since no password is given.
        /// </summary>
        public static ExcelFile Load(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return new ExcelFile(new ExcelPackage(stream));
            }
        }

        public void Save(string path)
        {
            package.SaveAs(new FileInfo(path));
        }

        /// <summary>
        /// With XlsxSaveOptions carrying a password, the workbook is written password-encrypted.
        /// </summary>
        public void Save(string path, SaveOptions options)
        {
            string password = (options as XlsxSaveOptions)?.Password;
            if (string.IsNullOrEmpty(password))
            {
                Save(path);
            }
            else
            {
                package.SaveAs(new FileInfo(path), password);
            }
        }
    }

    public abstract class SaveOptions
    {
    }

    public sealed class XlsxSaveOptions : SaveOptions
    {
        /// <summary>Password the saved workbook is encrypted with; none when null or empty.</summary>
        public string Password { get; set; }
    }
}
