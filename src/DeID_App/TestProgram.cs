/*
 * Runs a sample text through PhiFilter and builds rows that pair original tokens with their
 * scrubbed counterparts and the rule that fired. With a case ID, TestMainProgram first loads that
 * case's patient identifiers from the database into a set handed to the filter: split name parts,
 * every column from index 3 on and many date-of-birth renderings. With an empty ID the set stays
 * empty. CreateTestRows splits the original and cleaned texts with one delimiter regex and walks
 * both arrays in step, keeping an offset where one [UNOS] replaced several tokens. The main
 * window's whitespaceBox decides whether delimiter tokens get rows.
 */
using BrideBex.ConnectionManagement;
using BrideBex;
using BrideBex.Radar;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows;
using System.Text.RegularExpressions;

namespace DeID_App
{
    class TestProgram
    {
        /// <summary>
        /// Returns the rows and writes the cleaned text to resultingString. In the case-ID path a
        /// failure is reported, null is returned and resultingString keeps its value.
        /// </summary>
        public List<TestRow> TestMainProgram(CyvavikConnection connection, string testString, string cyvavikCaseID, ref string resultingString)
        {
            List<TestRow> testRows = new List<TestRow>();

            PhiFilter filter = new PhiFilter(connection);
            HashSet<string> names = new HashSet<string>();

            // cyvavikCaseID must not be null. The Guid is parsed before the try, so a malformed ID
            // throws FormatException to the caller instead of reaching AlertUser.
            if (!cyvavikCaseID.Equals(""))
            {
                Guid case_id = new Guid(cyvavikCaseID);
                try
                {

                    // Names are split on apostrophe, hyphen and space so each part is matched on
                    // its own: Mary-Ann gives MARY and ANN. trimChar strips leading zeros from
                    // column 3, so 00123 also adds 123.
                    char[] separators = { '\'', '-', ' ' };
                    char[] trimChar = { '0' };
                    using (var sqlConnection = new SqlConnection(connection.BuildConnectionString()))
                    {
                        sqlConnection.Open();
                        using (SqlCommand cmd = sqlConnection.CreateCommand())
                        {
                            // Columns 0 to 7 are identifying fields, and the rest render the birth
                            // date in many text forms so the filter can find any of them. In the
                            // STUFF forms a '/' is put in front, every '/0' becomes '/' so each
                            // part loses a leading zero, and STUFF removes the added '/' again.
                            // REPLACE then swaps the slashes for nothing, a space, a dot or a
                            // hyphen. Styles 106 and 107 add month-name forms.
                            cmd.CommandText = "select AP.AIMS_first_name, AP.AIMS_last_name, AP.AIMS_middle_name, AP.AIMS_reg_num, AP.AIMS_ssn, AP.AIMS_Address_City, AP.AIMS_Address_Postal_Code, AP.AIMS_Phone_Number," +

            //1-12 All DOB Formats MM/dd/yyyy
            "CONVERT(VARCHAR, AP.AIMS_dob, 101)," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', '')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', ' ')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', '.')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', '-')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 101), '/', '')," +
            "STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,'')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', '')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', ' ')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', '.')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', '-')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,101),'/0','/'),1,1,''), '/', '')," +

            //13-24 All DOB Formats yyyy/MM/dd
            "CONVERT(VARCHAR, AP.AIMS_dob, 111)," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', '')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', ' ')," +

            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', '.')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', '-')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 111), '/', '')," +
            "STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,'')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', '')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', ' ')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', '.')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', '-')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,111),'/0','/'),1,1,''), '/', '')," +

            //25-36 All DOB Formats dd/MM/yyyy
            "CONVERT(VARCHAR, AP.AIMS_dob, 103)," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', '')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', ' ')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', '.')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', '-')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 103), '/', '')," +
            "STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,'')," + "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', '')," + "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', ' '),REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', '.')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', '-')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,103),'/0','/'),1,1,''), '/', '')," +

            //37-48 All DOB Formats MM/dd/yy
            "CONVERT(VARCHAR, AP.AIMS_dob, 1)," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', '')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', ' ')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', '.')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', '-')," +
            "REPLACE(CONVERT(VARCHAR, AP.AIMS_dob, 1), '/', '')," +
            "STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,'')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', '')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', ' ')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', '.')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', '-')," +
            "REPLACE(STUFF(REPLACE('/'+CONVERT(VARCHAR, AP.AIMS_dob,1),'/0','/'),1,1,''), '/', '')," +


            "CONVERT(VARCHAR, AP.AIMS_dob, 106)," +
            "CONVERT(VARCHAR, AP.AIMS_dob, 107)" +
                            "from AIMS_Patients AP join AIMS_IntraopCaseInfo AIC on AP.cyvavik_patient_ID = AIC.cyvavik_patient_id where AIC.cyvavik_case_id = @case_id";
                            cmd.CommandType = System.Data.CommandType.Text;
                            cmd.Parameters.AddWithValue("case_id", case_id);
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {


                                // A case may join to several rows; every row adds to the same set,
                                // and the HashSet drops repeats.
                                while (reader.Read())
                                {
                                    if (!reader.IsDBNull(0))
                                    {
                                        // Consecutive separators yield empty strings, and those
                                        // are added to the set too.
                                        string[] firstNames = reader.GetString(0).Split(separators);
                                        foreach (string f in firstNames)
                                        {
                                            names.Add(f.ToUpper());
                                        }
                                    }
                                    if (!reader.IsDBNull(1))
                                    {
                                        string[] lastNames = reader.GetString(1).Split(separators);
                                        foreach (string l in lastNames)
                                        {
                                            names.Add(l.ToUpper());
                                        }
                                    }
                                    if (!reader.IsDBNull(2))
                                    {
                                        string[] middleNames = reader.GetString(2).Split(separators);
                                        foreach (string m in middleNames)
                                        {
                                            names.Add(m.ToUpper());
                                        }
                                    }
                                    if (!reader.IsDBNull(3))
                                        names.Add(reader.GetString(3).TrimStart(trimChar));
                                    if (!reader.IsDBNull(5))
                                        names.Add(reader.GetString(5).ToUpper());
                                    // Every column from index 3 on is also added unchanged, so
                                    // columns 3 and 5 appear both transformed and as read.
                                    // GetString requires each of these columns to come back as a
                                    // string.
                                    for( int i = 3; i < reader.FieldCount; i++ )
                                    {
                                        if( !reader.IsDBNull(i) )
                                        {
                                            names.Add(reader.GetString(i));
                                        }
                                    }
                                }

                            }
                        }
                    }

                    // The filter gets the text and the collected identifiers. Its cleanString
                    // becomes the output, and its ruleTriggered list, indexed like the result
                    // tokens, feeds the rows.
                    PhiResult res = filter.Filter(testString, names);

                    testRows = CreateTestRows(testString, res);
                    resultingString = res.cleanString;
                }

                catch (Exception ex)
                {
                    ErrorReportRequest.AlertUser("Sample testing program could not complete.", BrideBex.LogEventSeverity.Error, ex, "PhiScrubbing");
                    return null;
                }

            }
            else
            {
                // Without a case ID the filter runs with an empty set and outside any try, so its
                // exceptions reach the caller.
                PhiResult res = filter.Filter(testString, names);

                testRows = CreateTestRows(testString, res);
                resultingString = res.cleanString;
            }
            return testRows;
        }

        public List<TestRow> CreateTestRows(string testString, PhiResult res)
        {
            
            List<TestRow> testRows = new List<TestRow>();

            // Only the original is trimmed; the cleaned text is split as returned.
            testString = testString.Trim();

            // Every delimiter is a capture group, so Regex.Split keeps each delimiter as its own
            // element and yields an empty string between adjacent delimiters: "Hi, Bob" splits
            // into Hi, ",", "", " " and Bob. Both texts thus share one token layout.
            Regex rgx = new Regex(@"(\s+)|(')|(,)|(\.)|(\/)|(\()|(\))|(:)|(-)|(\{)|(})|(\?)|(\<)|(\>)|(;)|(\|)|(\+)|(~)|(`)", RegexOptions.Compiled);
            string[] originalWords = rgx.Split(testString);
            string[] resultWords = rgx.Split(res.cleanString);

            try
            {

                // The main window is found by its runtime type name. If none is open, reading
                // whitespaceBox below throws, and the catch reports it and returns an empty list.
                var mainWindow = (Window)null;
                foreach (var window in Application.Current.Windows)
                {
                    if (window.GetType().ToString() == "DeID_App.MainWindow")
                    {
                        mainWindow = (MainWindow)window;
                        break;
                    }
                }

                // diff is how far the original index runs ahead of the result index. It only
                // grows, once for each extra original token a [UNOS] absorbs. bDone marks that the
                // originals are used up and ends the outer loop.
                int diff = 0;
                Boolean bDone = false;
                // When the box is checked, delimiter tokens get rows like words; otherwise they
                // are skipped in both arrays.
                if (((MainWindow)mainWindow).whitespaceBox.IsChecked.GetValueOrDefault())
                {

                    for (int i = 0; i < resultWords.Length; i++)
                    {
                        if (!resultWords[i].Equals(""))
                        {
                            // One [UNOS] may replace several original tokens, so compare two
                            // tokens ahead, past the delimiter, until the originals catch up. For
                            // "John Smith visited" scrubbed to "[UNOS] visited", John and " " are
                            // emitted in the loop (diff reaches 2) and Smith after it, all against
                            // [UNOS]. A [UNOS] that ends the result takes every original token left.
                            if (resultWords[i].Equals("[UNOS]") && !originalWords[i + diff].Equals("[UNOS]"))
                            {
                                while (i + 2 < resultWords.Length ? !originalWords[i + diff + 2].Equals(resultWords[i + 2]) : i + diff + 1 < originalWords.Length)
                                {

                                    // Each absorbed original is paired with the [UNOS] and that
                                    // result token's rule.
                                    TestRow tr = new TestRow(originalWords[i + diff], res.ruleTriggered[i], resultWords[i]);
                                    testRows.Add(tr);
                                    diff++;
                                    // When two originals remain, this emits the first and the row
                                    // after the loop takes the last, so the originals are
                                    // exhausted and bDone stops the outer loop.
                                    if (i + diff + 2 == originalWords.Length) // We reach the end of testword
                                    {
                                        TestRow tr2 = new TestRow(originalWords[i + diff], res.ruleTriggered[i], resultWords[i]);
                                        testRows.Add(tr2);
                                        diff++;
                                        bDone = true;
                                        break;
                                    }
                                }
                            }

                            // The current original, after any absorbed ones, is paired with this
                            // result token.
                            TestRow r = new TestRow(originalWords[i + diff], res.ruleTriggered[i], resultWords[i]);
                            testRows.Add(r);
                            if (bDone) // We reach the end of resultWords
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < resultWords.Length; i++)
                    {
                        // Delimiter and empty result tokens get no row, but i still moves past
                        // them, which keeps the arrays aligned.
                        if (!rgx.IsMatch(resultWords[i]) && !resultWords[i].Equals(""))
                        {
                            if (resultWords[i].Equals("[UNOS]") && !originalWords[i + diff].Equals("[UNOS]"))
                            {
                                while (i + 2 < resultWords.Length ? !originalWords[i + diff + 2].Equals(resultWords[i + 2]) : i + diff + 1 < originalWords.Length)
                                {
                                    // Delimiter originals inside a [UNOS] run advance diff without
                                    // producing a row.
                                    if (!rgx.IsMatch(originalWords[i + diff]))
                                    {
                                        TestRow tr = new TestRow(originalWords[i + diff], res.ruleTriggered[i], resultWords[i]);
                                        testRows.Add(tr);
                                    }
                                    diff++;
                                    if (i + diff + 2 == originalWords.Length) // We reach the end of testword
                                    {
                                        if (!rgx.IsMatch(originalWords[i + diff]))
                                        {
                                            TestRow tr2 = new TestRow(originalWords[i + diff], res.ruleTriggered[i], resultWords[i]);
                                            testRows.Add(tr2);
                                        }
                                        diff++;
                                        bDone = true;
                                        break;
                                    }
                                }
                            }

                            // A delimiter in the paired original position gets no row.
                            if (!rgx.IsMatch(originalWords[i + diff]))
                            {
                                TestRow r = new TestRow(originalWords[i + diff], res.ruleTriggered[i], resultWords[i]);
                                testRows.Add(r);
                            }
                            if (bDone) // We reach the end of resultWords
                            {
                                break;
                            }
                        }
                        

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported, and the rows built so far are returned.
                ErrorReportRequest.AlertUser("Sample testing program cannot be properly completed.", BrideBex.LogEventSeverity.Error, ex, "PhiScrubbing");
            }
            return testRows;
        }
    }
}
