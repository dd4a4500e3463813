// Stand-in for the Crystal Reports runtime (CrystalDecisions), a report renderer that is not available here.
// A "report" is a plain XML file: <Report><Parameter Name="" Kind=""/><Table Name="" Location=""/><Subreport Name="">…</Subreport></Report>.
// ExportToDisk writes the report's state (parameters, table log-ons, print options) as XML; nothing is rendered.
// The enum numbers are the library's own, since definitions store them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Shared
{
    public enum PaperOrientation { DefaultPaperOrientation = 0, Portrait = 1, Landscape = 2 }

    public enum PaperSize { DefaultPaperSize = 0, PaperLetter = 1, PaperLegal = 5, PaperA3 = 8, PaperA4 = 9, PaperA5 = 11 }

    public enum PaperSource { Upper = 1, Lower = 2, Middle = 3, Manual = 4, Envelope = 5, EnvManual = 6, Auto = 7, Tractor = 8, SmallFormat = 9, LargeFormat = 10, LargeCapacity = 11, Cassette = 14 }

    public enum PrinterDuplex { Default = 0, Simplex = 1, Vertical = 2, Horizontal = 3 }

    public enum ExportFormatType { NoFormat = 0, CrystalReport = 1, RichText = 2, WordForWindows = 3, Excel = 4, PortableDocFormat = 5, HTML32 = 6, HTML40 = 7, ExcelRecord = 8, Text = 9, CharacterSeparatedValues = 10, TabSeperatedText = 11, EditableRTF = 12, Xml = 13 }

    public enum ParameterValueKind { NumberParameter = 0, CurrencyParameter = 1, BooleanParameter = 2, DateParameter = 3, StringParameter = 4, DateTimeParameter = 5, TimeParameter = 6 }

    public abstract class ParameterValue
    {
    }

    public class ParameterDiscreteValue : ParameterValue
    {
        public object Value { get; set; }
    }

    public class ParameterValues : List<ParameterValue>
    {
    }

    public class ConnectionInfo
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
    }

    public class TableLogOnInfo
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();
    }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ParameterFieldDefinition
    {
        public string Name { get; set; }
        public ParameterValueKind ParameterValueKind { get; set; }
        public ParameterValues CurrentValues { get; private set; } = new ParameterValues();

        public void ApplyCurrentValues(ParameterValues values)
        {
            CurrentValues = values;
        }
    }

    public class ParameterFieldDefinitions
    {
        internal readonly Dictionary<string, ParameterFieldDefinition> Fields = new Dictionary<string, ParameterFieldDefinition>(StringComparer.OrdinalIgnoreCase);

        public ParameterFieldDefinition this[string name]
        {
            get
            {
                ParameterFieldDefinition field;
                if (!Fields.TryGetValue(name, out field))
                    throw new ArgumentException("Paramètre inconnu de l'état : " + name);
                return field;
            }
        }
    }

    public class DataDefinition
    {
        public ParameterFieldDefinitions ParameterFields { get; } = new ParameterFieldDefinitions();
    }

    public class Table
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public TableLogOnInfo LogOnInfo { get; private set; } = new TableLogOnInfo();

        public void ApplyLogOnInfo(TableLogOnInfo logOnInfo)
        {
            LogOnInfo = logOnInfo;
        }
    }

    public class Database
    {
        public List<Table> Tables { get; } = new List<Table>();
    }

    public class ReportObject
    {
    }

    public class SubreportObject : ReportObject
    {
        internal ReportDocument Subreport;

        public string SubreportName { get; set; }

        /// <summary>
        /// The name argument is ignored in this stub, which returns the subreport read along with
        /// this object; Crystal Reports opens the subreport with that name.
        /// </summary>
        public ReportDocument OpenSubreport(string name)
        {
            return Subreport;
        }
    }

    public class ReportDefinition
    {
        public List<ReportObject> ReportObjects { get; } = new List<ReportObject>();
    }

    public class PrintOptions
    {
        public string PrinterName { get; set; } = "";
        public PaperOrientation PaperOrientation { get; set; }
        public PaperSize PaperSize { get; set; }
        public PaperSource PaperSource { get; set; } = PaperSource.Auto;
        public PrinterDuplex PrinterDuplex { get; set; }
    }

    public class ReportDocument : IDisposable
    {
        private string printed = "";

        public DataDefinition DataDefinition { get; } = new DataDefinition();
        public Database Database { get; } = new Database();
        public ReportDefinition ReportDefinition { get; } = new ReportDefinition();
        public PrintOptions PrintOptions { get; } = new PrintOptions();
        public bool HasSavedData { get; private set; }

        /// <summary>
        /// This stub reads a plain XML file; Crystal Reports loads a report file.
        /// </summary>
        public void Load(string fileName)
        {
            read(XElement.Load(fileName));
        }

        private void read(XElement report)
        {
            HasSavedData = (bool?)report.Attribute("SavedData") ?? false;
            foreach (XElement p in report.Elements("Parameter"))
                DataDefinition.ParameterFields.Fields[(string)p.Attribute("Name")] = new ParameterFieldDefinition { Name = (string)p.Attribute("Name"), ParameterValueKind = (ParameterValueKind)Enum.Parse(typeof(ParameterValueKind), (string)p.Attribute("Kind") ?? "StringParameter") };
            foreach (XElement t in report.Elements("Table"))
                Database.Tables.Add(new Table { Name = (string)t.Attribute("Name"), Location = (string)t.Attribute("Location") ?? (string)t.Attribute("Name") });
            foreach (XElement s in report.Elements("Subreport"))
            {
                ReportDocument sub = new ReportDocument();
                sub.read(s);
                ReportDefinition.ReportObjects.Add(new SubreportObject { SubreportName = (string)s.Attribute("Name"), Subreport = sub });
            }
        }

        /// <summary>
        /// Empty in this stub; Crystal Reports refreshes the report's data here.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Only records its arguments in this stub; Crystal Reports sends the report to the printer
        /// named in PrintOptions.
        /// </summary>
        public void PrintToPrinter(int copies, bool collated, int startPage, int endPage)
        {
            printed = string.Format("{0};{1};{2};{3}", copies, collated, startPage, endPage);
        }

        /// <summary>
        /// This stub writes its recorded state as XML whatever the format; Crystal Reports renders
        /// the report in the requested format.
        /// </summary>
        public void ExportToDisk(ExportFormatType format, string fileName)
        {
            state(format).Save(fileName);
        }

        private XElement state(ExportFormatType format)
        {
            return new XElement("Report", new XAttribute("Format", format), new XAttribute("Printed", printed),
                new XElement("PrintOptions", new XAttribute("PrinterName", PrintOptions.PrinterName), new XAttribute("PaperOrientation", PrintOptions.PaperOrientation),
                    new XAttribute("PaperSize", PrintOptions.PaperSize), new XAttribute("PaperSource", PrintOptions.PaperSource), new XAttribute("PrinterDuplex", PrintOptions.PrinterDuplex)),
                DataDefinition.ParameterFields.Fields.Values.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name),
                    p.CurrentValues.OfType<ParameterDiscreteValue>().Select(v => new XElement("Value", new XAttribute("Type", v.Value.GetType().Name), Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture))))),
                Database.Tables.Select(t => new XElement("Table", new XAttribute("Name", t.Name), new XAttribute("Location", t.Location),
                    new XAttribute("Server", t.LogOnInfo.ConnectionInfo.ServerName ?? ""), new XAttribute("Database", t.LogOnInfo.ConnectionInfo.DatabaseName ?? ""),
                    new XAttribute("User", t.LogOnInfo.ConnectionInfo.UserID ?? ""), new XAttribute("Password", t.LogOnInfo.ConnectionInfo.Password ?? ""))),
                ReportDefinition.ReportObjects.OfType<SubreportObject>().Select(s => new XElement("Subreport", new XAttribute("Name", s.SubreportName), s.Subreport.state(format).Elements())));
        }

        /// <summary>
        /// Empty in this stub; Crystal Reports closes the report and frees its resources.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
