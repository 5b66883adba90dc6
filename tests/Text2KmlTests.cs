using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace gtxt2kml.Tests
{
    public class Text2KmlTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder keeps each test's input and output files apart from those of other
        /// tests.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private string InputPath => Path.Combine(folder, "flight.txt");
        private string OutputPath => Path.Combine(folder, "flight.kml");

        public Text2KmlTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes the log and KML files left inside.
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Writes a log with the given line 2, home point and records, converts it as the Convert
        /// button does and returns the KML; what Convert throws is passed on.
        /// </summary>
        private string Convert(string marker, string homeLongitude, string homeLatitude, params string[] records)
        {
            File.WriteAllLines(InputPath, new[] { "Log", marker, "", "Home Longitude: " + homeLongitude, "Home Latitude: " + homeLatitude, "", "Tick Time Sats Lon Lat Alt" });
            File.AppendAllLines(InputPath, records);
            Text2Kml.Convert(InputPath, OutputPath);
            return File.ReadAllText(OutputPath);
        }

        /// <summary>
        /// Converts as above on a machine whose culture writes a comma for the decimal point and a
        /// dot between thousands.
        /// </summary>
        private string ConvertWithCommaDecimals(string marker, string homeLongitude, string homeLatitude, params string[] records)
        {
            // InvariantCulture is read-only, so it is cloned to get a NumberFormat that can be
            // changed.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                return Convert(marker, homeLongitude, homeLatitude, records);
            }
            finally
            {
                // Restoring in finally keeps a throwing conversion from leaving the comma culture
                // on the thread.
                CultureInfo.CurrentCulture = saved;
            }
        }

        /// <summary>
        /// The KML holds the home point, the two records in order, and ends with the footer.
        /// </summary>
        private static void AssertPath(string kml, string home, string firstRecord, string secondRecord)
        {
            Assert.Contains("<coordinates>" + home + "</coordinates>", kml);
            // Requiring the newline matches the record as a whole line end, so "120.5" cannot
            // match "120.55". The value is above 0 because the header comes first.
            int first = kml.IndexOf(firstRecord + Environment.NewLine);
            Assert.True(first > 0);
            Assert.True(kml.IndexOf(secondRecord + Environment.NewLine) > first);
            Assert.EndsWith("</kml>", kml.TrimEnd());
        }

        [Fact]
        public void CyclopsLogGivesHomePointAndPathInOrder()
        {
            string[] records = { "1 10:00:01 7 139.61 35.71 120.5 2 3 4 5 6 7 8", "2 10:00:02 7 -0.125 -51.5 -3 2 3 4 5 6 7 8" };
            string kml = Convert("CYCLOPS FPV Assistant", "139.5", "35.25", records);

            AssertPath(kml, "139.5,35.25", "139.61,35.71,120.5", "-0.125,-51.5,-3");
            // Equal output under the comma culture shows that "139.5" is not parsed or written
            // through the current culture.
            Assert.Equal(kml, ConvertWithCommaDecimals("CYCLOPS FPV Assistant", "139.5", "35.25", records));
        }

        [Fact]
        public void TornadoLogNegatesWestAndSouth()
        {
            // The suffixes set the sign: 0.125W becomes -0.125 and 51.5S becomes -51.5, while E
            // and N stay positive.
            string[] records = { "1 10:00:01 7 139.61E 35.71N 120.5 2 3 4 5 6 7 8 9", "2 10:00:02 7 0.125W 51.5S 30.5 2 3 4 5 6 7 8 9" };
            string kml = Convert("TORNADO OSD Flight Data", "0.5W", "51.25S", records);

            AssertPath(kml, "-0.5,-51.25", "139.61,35.71,120.5", "-0.125,-51.5,30.5");
            Assert.Equal(kml, ConvertWithCommaDecimals("TORNADO OSD Flight Data", "0.5W", "51.25S", records));
        }

        [Fact]
        public void BadLogThrowsFormatExceptionNamingTheLine()
        {
            var e = Assert.Throws<FormatException>(() => Convert("GPS Logger", "139.5", "35.25"));
            Assert.Equal("Invalid file format: GPS Logger", e.Message);

            e = Assert.Throws<FormatException>(() => Convert("CYCLOPS FPV Assistant", "east", "35.25"));
            Assert.Equal("Invalid home longitude at line 4", e.Message);

            e = Assert.Throws<FormatException>(() => Convert("CYCLOPS FPV Assistant", "", "35.25"));
            Assert.Equal("Invalid home longitude at line 4", e.Message);

            e = Assert.Throws<FormatException>(() => Convert("CYCLOPS FPV Assistant", "139.5", "north"));
            Assert.Equal("Invalid home latitude at line 5", e.Message);

            e = Assert.Throws<FormatException>(() => Convert("TORNADO OSD Flight Data", "139.5E", "35.25N",
                "1 10:00:01 7 139.61E 35.71N 120.5 2 3 4 5 6 7 8 9",
                "2 10:00:02 7 139.62E 35.72N 121 2 3 4 5 6 7 8"));
            Assert.Equal("Invalid line 9", e.Message);
            // The record read before the bad line is still in the output file after the throw.
            Assert.Contains("139.61,35.71,120.5", File.ReadAllText(OutputPath));

            File.WriteAllText(InputPath, "Log");
            e = Assert.Throws<FormatException>(() => Text2Kml.Convert(InputPath, OutputPath));
            Assert.Equal("Invalid file format: ", e.Message);

            File.WriteAllLines(InputPath, new[] { "Log", "CYCLOPS FPV Assistant" });
            e = Assert.Throws<FormatException>(() => Text2Kml.Convert(InputPath, OutputPath));
            Assert.Equal("Invalid home longitude at line 4", e.Message);
        }
    }
}
