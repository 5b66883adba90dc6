using System;
using System.Globalization;
using System.IO;
using System.Security;

namespace gtxt2kml
{
    class Text2Kml
    {
        public static void Convert(string inputPath, string outputPath)
        {
            // Counts lines read so far, so after each ReadLine it is the 1-based number of that
            // line.
            int lineNumber = 0;
            using (var sr = new StreamReader(inputPath))
            using (var sw = new StreamWriter(outputPath))
            {
                // line 1
                sr.ReadLine();
                ++lineNumber;

                // End of file yields null; mapping it to empty text makes a short file fail the
                // format check below rather than fail on null.
                string line = sr.ReadLine() ?? string.Empty;
                ++lineNumber;
                // line 2
                FileFormat format = FileFormat.Invalid;
                if (line.Contains("CYCLOPS FPV Assistant"))
                {
                    format = FileFormat.CYCLOPS_FPV_Assistant;
                }
                else if (line.Contains("TORNADO OSD Flight Data"))
                {
                    format = FileFormat.TORNADO_OSD_Flight_Data;
                }
                else
                {
                    throw new FormatException("Invalid file format: " + line);
                }

                // line 3
                sr.ReadLine();
                ++lineNumber;

                // line 4
                line = sr.ReadLine() ?? string.Empty;
                ++lineNumber;

                // Splitting on spaces and tabs with empty entries removed treats runs of blanks as
                // one separator, so items[2] is the third non-blank token.
                string[] items = line.Split(Delimitors, StringSplitOptions.RemoveEmptyEntries);
                double homeLongitude;
                if (items.Length < 3 || !TryParseGeoFloat(items[2], out homeLongitude))
                {
                    throw new FormatException("Invalid home longitude at line " + lineNumber);
                }

                line = sr.ReadLine() ?? string.Empty;
                ++lineNumber;

                items = line.Split(Delimitors, StringSplitOptions.RemoveEmptyEntries);
                double homeLatitude;
                if (items.Length < 3 || !TryParseGeoFloat(items[2], out homeLatitude))
                {
                    throw new FormatException("Invalid home latitude at line " + lineNumber);
                }
                
                // Writes {0} and {1} as the XML-escaped input path and {2},{3} as the home point,
                // longitude first as KML requires.
                sw.WriteLine(string.Format(CultureInfo.InvariantCulture, kmlHeader, SecurityElement.Escape(inputPath), SecurityElement.Escape(inputPath), homeLongitude, homeLatitude));
                
                sr.ReadLine();
                ++lineNumber;

                sr.ReadLine();
                ++lineNumber;
                
                FlyingRecord currentRecord;
                // Format can only be one of the two known values here because Invalid threw above,
                // so the switch always assigns a parser.
                TryParseFlyingRecordFunc tryParse = null;
                switch (format)
                {
                    case FileFormat.CYCLOPS_FPV_Assistant: tryParse = TryParseFlyingRecordCyclops; break;
                    case FileFormat.TORNADO_OSD_Flight_Data: tryParse = TryParseFlyingRecordTornado; break;                    
                }

                // Each remaining line must be a record: a blank one has no tokens, fails the field
                // count and stops the conversion.
                while ((line = sr.ReadLine()) != null)
                {
                    ++lineNumber;
                    if (!tryParse(line, out currentRecord))
                    {
                        throw new FormatException("Invalid line " + lineNumber);
                    }
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", currentRecord.longitude, currentRecord.latitude, currentRecord.altitude));
                }

                // last line
                sw.WriteLine(kmlFooter);
            }

        }

        /// <summary>
        /// Cyclops records need exactly 13 tokens; tokens 4 to 6 are longitude, latitude and
        /// altitude as plain signed numbers, with ',' accepted only as thousands grouping.
        /// </summary>
        static bool TryParseFlyingRecordCyclops(string line, out FlyingRecord r)
        {
            r = new FlyingRecord();
            string[] items = line.Split(Delimitors, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length != 13)
            {
                return false;
            }
            if (!double.TryParse(items[3], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r.longitude))
            {
                return false;
            }
            if (!double.TryParse(items[4], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r.latitude))
            {
                return false;
            }
            if (!double.TryParse(items[5], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r.altitude))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tornado records need exactly 14 tokens; longitude and latitude may carry a hemisphere
        /// letter, while altitude is a plain number.
        /// </summary>
        static bool TryParseFlyingRecordTornado(string line, out FlyingRecord r)
        {
            r = new FlyingRecord();
            string[] items = line.Split(Delimitors, StringSplitOptions.RemoveEmptyEntries);
            if (items.Length != 14)
            {
                return false;
            }
            if (!TryParseGeoFloat(items[3], out r.longitude))
            {
                return false;
            }
            if (!TryParseGeoFloat(items[4], out r.latitude))
            {
                return false;
            }
            if (!double.TryParse(items[5], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out r.altitude))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parses a coordinate with an optional trailing hemisphere letter: E and N keep the sign,
        /// W and S negate it, e.g. "35.2S" gives -35.2; without a letter the whole text is parsed.
        /// The text must be non-empty, which split tokens always are.
        /// </summary>
        static bool TryParseGeoFloat(string geoStr, out double geo)
        {
            char c = geoStr[geoStr.Length - 1];
            if (c != 'E' && c != 'N' && c != 'W' && c != 'S')
            {
                return double.TryParse(geoStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out geo);
            }
         
            geoStr = geoStr.Substring(0, geoStr.Length - 1);
            if (!double.TryParse(geoStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out geo))
            {
                return false;
            }           
            if (c != 'E' && c != 'N')
            {
                geo = -geo;
            }
            return true;
        }  

        enum FileFormat
        {
            Invalid,
            CYCLOPS_FPV_Assistant,
            TORNADO_OSD_Flight_Data,
        }

        /// <summary>
        /// One parsed point; the parsers fill longitude, latitude and altitude.
        /// </summary>
        struct FlyingRecord
        {
            public long tick;
            public double latitude;
            public double longitude;
            public double altitude;
        }

        /// <summary>
        /// Lets Convert pick a parser once by format and call it for every record line.
        /// </summary>
        delegate bool TryParseFlyingRecordFunc(string line, out FlyingRecord record);

        /// <summary>
        /// Placeholders {0} and {1} take the source path and {2},{3} the home point; there are no
        /// other braces, which string.Format would reject. It ends inside an open coordinates
        /// element so record tuples follow directly.
        /// </summary>
        const string kmlHeader =
@"<?xml version=""1.0"" encoding=""UTF-8""?>
	<kml xmlns=""http://www.opengis.net/kml/2.2"">
	  <Document>
	    <name>Paths</name>
	    <description>from {0}</description>
	    <Style id=""yellowLineGreenPoly"">
	      <LineStyle>
	        <color>7f00ffff</color>
	        <width>4</width>
	      </LineStyle>
	      <PolyStyle>
	        <color>7f00ff00</color>
	      </PolyStyle>
	    </Style>
	    <Placemark>
	      <name>from {1}</name>
	      <description>Transparent green wall with yellow outlines</description>
	      <styleUrl>#yellowLineGreenPoly</styleUrl>
	      <Point>
	         <coordinates>{2},{3}</coordinates>
	      </Point>
	      <LineString>
	        <extrude>1</extrude>
	        <altitudeMode>relativeToGround</altitudeMode>
	        <coordinates>";

        /// <summary>
        /// Closes the coordinates, LineString, Placemark, Document and kml elements opened by
        /// kmlHeader.
        /// </summary>
        const string kmlFooter =
@"        </coordinates>
      </LineString>
    </Placemark>
  </Document>
</kml>";

        static readonly char[] Delimitors = { ' ', '\t' };
    }
}
